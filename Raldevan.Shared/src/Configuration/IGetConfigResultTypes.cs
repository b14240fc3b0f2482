// The result interfaces of the configuration service's queries that the generated result
// classes implement and ConfigServiceProvider reads.

using System;
using System.Collections.Generic;

namespace Raldevan.Shared.Configuration
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentExcludedWebsiteEntries
    {
        string ApplicationName { get; }

        string DisplayName { get; }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentExcludedWebsiteEntries_AgentWebsiteEntry : IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentExcludedWebsiteEntries
    {
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries
    {
        string ApplicationName { get; }

        string DisplayName { get; }

        global::System.Collections.Generic.IReadOnlyList<IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_MetadataSignatures>? MetadataSignatures { get; }

        global::System.Collections.Generic.IReadOnlyList<string>? IgnoreTitles { get; }

        IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy? SuggestedTaxonomy { get; }

        string? TitleBarTemplate { get; }

        string? DescriptionTemplate { get; }

        string? Group { get; }

        global::System.Nullable<bool> ImageCapture { get; }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_AgentWebsiteEntry : IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries
    {
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_MetadataSignatures
    {
        global::System.String AccessibilitySignature { get; }

        global::System.String MetadataField { get; }

        global::System.Nullable<Boolean> NewActivity { get; }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_MetadataSignatures_AccessibilitySignatureMetadataEntry : IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_MetadataSignatures
    {
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy
    {
        global::System.String Domain { get; }

        global::System.String Source { get; }

        global::System.String Category { get; }

        global::System.String Technology { get; }

        global::System.String Mechanism { get; }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy_TaxonomyEntry : IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy
    {
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries
    {
        string Process { get; }

        string WindowTitle { get; }

        global::System.Nullable<int> TitleBarPollingIntervalSeconds { get; }

        global::System.Collections.Generic.IReadOnlyList<IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries>? AccessibilitySignatureMetadataEntries { get; }

        global::System.Collections.Generic.IReadOnlyList<string>? IgnoreTitles { get; }

        IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_SuggestedTaxonomy? SuggestedTaxonomy { get; }

        string? TitleBarTemplate { get; }

        string? DescriptionTemplate { get; }

        global::System.Nullable<bool> ImageCapture { get; }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries
    {
        global::System.String AccessibilitySignature { get; }

        global::System.String MetadataField { get; }

        global::System.Nullable<Boolean> NewActivity { get; }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries_AccessibilitySignatureMetadataEntry : IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries
    {
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AgentApplicationEntry : IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries
    {
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_SuggestedTaxonomy
    {
        global::System.String Domain { get; }

        global::System.String Source { get; }

        global::System.String Category { get; }

        global::System.String Technology { get; }

        global::System.String Mechanism { get; }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_SuggestedTaxonomy_TaxonomyEntry : IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_SuggestedTaxonomy
    {
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetCustomerSelfConfig_GetCustomerSelfConfig_CustomerConfig : IGetCustomerSelfConfig_GetCustomerSelfConfig
    {
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetGlobalConfig_GetGlobalConfig_GlobalConfig : IGetGlobalConfig_GetGlobalConfig
    {
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetUserSelfConfig_GetUserSelfConfig_AgentExcludedWebsiteEntries
    {
        string ApplicationName { get; }

        string DisplayName { get; }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries
    {
        string ApplicationName { get; }

        string? DisplayName { get; }

        global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_MetadataSignatures> MetadataSignatures { get; }

        global::System.Collections.Generic.IReadOnlyList<string> IgnoreTitles { get; }

        global::Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy SuggestedTaxonomy { get; }

        string TitleBarTemplate { get; }

        string DescriptionTemplate { get; }

        string Group { get; }

        bool? ImageCapture { get; }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_AgentWebsiteEntry : IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries
    {
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_MetadataSignatures
    {
        string AccessibilitySignature { get; }

        string MetadataField { get; }

        bool? NewActivity { get; }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_MetadataSignatures_AccessibilitySignatureMetadataEntry : IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_MetadataSignatures
    {
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy
    {
        string Domain { get; }

        string Source { get; }

        string Category { get; }

        string Technology { get; }

        string? Mechanism { get; }
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy_TaxonomyEntry : IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy
    {
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries_AccessibilitySignatureMetadataEntry : IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries
    {
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_AgentApplicationEntry : IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries
    {
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_SuggestedTaxonomy_TaxonomyEntry : IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries_SuggestedTaxonomy
    {
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public partial interface IGetUserSelfConfig_GetUserSelfConfig_UserConfig : IGetUserSelfConfig_GetUserSelfConfig
    {
    }
}
