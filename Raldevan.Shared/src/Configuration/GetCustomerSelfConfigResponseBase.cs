using System.CodeDom.Compiler;
using StrawberryShake;
using StrawberryShake.Internal;

namespace Raldevan.Shared.Configuration;

#nullable enable

[GeneratedCode("StrawberryShake", "15.1.12.0")]
public class GetCustomerSelfConfig_GetCustomerSelfConfig_CustomerConfig : global::System.IEquatable<GetCustomerSelfConfig_GetCustomerSelfConfig_CustomerConfig?>, IGetCustomerSelfConfig_GetCustomerSelfConfig_CustomerConfig, IGetCustomerSelfConfig_GetCustomerSelfConfig
{
    public GetCustomerSelfConfig_GetCustomerSelfConfig_CustomerConfig(
        global::System.Nullable<double> agentAccessibilityCheckDurationInMinutes,
        string? agentMinimumWindowsClientVersionSupported,
        string? agentMinimumWindowsClientVersionSupportedMessage,
        global::System.Nullable<int> agentDelayAfterOutlookStartSeconds,
        global::System.Nullable<int> agentOutlookDelayAfterRaldevanStartSeconds,
        global::System.Nullable<double> agentEntryMinimumDuration,
        global::System.Collections.Generic.IReadOnlyList<IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentExcludedWebsiteEntries> agentExcludedWebsiteEntries,
        global::System.Nullable<double> agentIdleTime,
        global::System.Nullable<double> agentLaunchDarklyPollingIntervalDuration,
        string? agentLoggingEndpoint,
        string? agentLoggingSecureEndpoint,
        string? agentLoggingToken,
        global::System.Collections.Generic.IReadOnlyList<IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries> agentWindowsApplicationEntries,
        string? agentMetricsEndpoint,
        global::System.Nullable<double> agentSqlDbFlushTime,
        string? agentTracingEndpoint,
        global::System.Collections.Generic.IReadOnlyList<IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries> agentWebsiteEntries,
        string? code,
        string customerId,
        global::System.Uri? feedbackUrl,
        string? launchDarklyCustomerKey,
        string? launchDarklyEnvironmentKey,
        global::System.Nullable<global::Raldevan.Shared.Configuration.LogLevel> logLevel,
        string? name,
        global::System.Uri? supportUrl,
        global::System.Uri? timeServiceUrl)
    {
        AgentAccessibilityCheckDurationInMinutes = agentAccessibilityCheckDurationInMinutes;
        AgentMinimumWindowsClientVersionSupported = agentMinimumWindowsClientVersionSupported;
        AgentMinimumWindowsClientVersionSupportedMessage = agentMinimumWindowsClientVersionSupportedMessage;
        AgentDelayAfterOutlookStartSeconds = agentDelayAfterOutlookStartSeconds;
        AgentOutlookDelayAfterRaldevanStartSeconds = agentOutlookDelayAfterRaldevanStartSeconds;
        AgentEntryMinimumDuration = agentEntryMinimumDuration;
        AgentExcludedWebsiteEntries = agentExcludedWebsiteEntries;
        AgentIdleTime = agentIdleTime;
        AgentLaunchDarklyPollingIntervalDuration = agentLaunchDarklyPollingIntervalDuration;
        AgentLoggingEndpoint = agentLoggingEndpoint;
        AgentLoggingSecureEndpoint = agentLoggingSecureEndpoint;
        AgentLoggingToken = agentLoggingToken;
        AgentWindowsApplicationEntries = agentWindowsApplicationEntries;
        AgentMetricsEndpoint = agentMetricsEndpoint;
        AgentSqlDbFlushTime = agentSqlDbFlushTime;
        AgentTracingEndpoint = agentTracingEndpoint;
        AgentWebsiteEntries = agentWebsiteEntries;
        Code = code;
        CustomerId = customerId;
        FeedbackUrl = feedbackUrl;
        LaunchDarklyCustomerKey = launchDarklyCustomerKey;
        LaunchDarklyEnvironmentKey = launchDarklyEnvironmentKey;
        LogLevel = logLevel;
        Name = name;
        SupportUrl = supportUrl;
        TimeServiceUrl = timeServiceUrl;
    }
    public global::System.Nullable<double> AgentAccessibilityCheckDurationInMinutes { get; }
    public string? AgentMinimumWindowsClientVersionSupported { get; }
    public string? AgentMinimumWindowsClientVersionSupportedMessage { get; }
    public global::System.Nullable<int> AgentDelayAfterOutlookStartSeconds { get; }
    public global::System.Nullable<int> AgentOutlookDelayAfterRaldevanStartSeconds { get; }
    public global::System.Nullable<double> AgentEntryMinimumDuration { get; }
    public global::System.Collections.Generic.IReadOnlyList<IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentExcludedWebsiteEntries> AgentExcludedWebsiteEntries { get; }
    public global::System.Nullable<double> AgentIdleTime { get; }
    public global::System.Nullable<double> AgentLaunchDarklyPollingIntervalDuration { get; }
    public string? AgentLoggingEndpoint { get; }
    public string? AgentLoggingSecureEndpoint { get; }
    public string? AgentLoggingToken { get; }
    public global::System.Collections.Generic.IReadOnlyList<IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries> AgentWindowsApplicationEntries { get; }
    public string? AgentMetricsEndpoint { get; }
    public global::System.Nullable<double> AgentSqlDbFlushTime { get; }
    public string? AgentTracingEndpoint { get; }
    public global::System.Collections.Generic.IReadOnlyList<IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries> AgentWebsiteEntries { get; }
    public string? Code { get; }
    public string CustomerId { get; }
    public global::System.Uri? FeedbackUrl { get; }
    public string? LaunchDarklyCustomerKey { get; }
    public string? LaunchDarklyEnvironmentKey { get; }
    public global::System.Nullable<global::Raldevan.Shared.Configuration.LogLevel> LogLevel { get; }
    public string? Name { get; }
    public global::System.Uri? SupportUrl { get; }
    public global::System.Uri? TimeServiceUrl { get; }

    public virtual bool Equals(GetCustomerSelfConfig_GetCustomerSelfConfig_CustomerConfig? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        if (other.GetType() != GetType())
        {
            return false;
        }

        return object.Equals(AgentAccessibilityCheckDurationInMinutes, other.AgentAccessibilityCheckDurationInMinutes) && 
            (AgentMinimumWindowsClientVersionSupported is null && other.AgentMinimumWindowsClientVersionSupported is null || 
                AgentMinimumWindowsClientVersionSupported is not null && 
                AgentMinimumWindowsClientVersionSupported.Equals(other.AgentMinimumWindowsClientVersionSupported)) && 
            (AgentMinimumWindowsClientVersionSupportedMessage is null && other.AgentMinimumWindowsClientVersionSupportedMessage is null || 
                AgentMinimumWindowsClientVersionSupportedMessage is not null && 
                AgentMinimumWindowsClientVersionSupportedMessage.Equals(other.AgentMinimumWindowsClientVersionSupportedMessage)) && 
            object.Equals(AgentDelayAfterOutlookStartSeconds, other.AgentDelayAfterOutlookStartSeconds) && 
            object.Equals(AgentOutlookDelayAfterRaldevanStartSeconds, other.AgentOutlookDelayAfterRaldevanStartSeconds) && 
            object.Equals(AgentEntryMinimumDuration, other.AgentEntryMinimumDuration) && 
            ComparisonHelper.SequenceEqual((AgentExcludedWebsiteEntries as global::System.Collections.Generic.IEnumerable<IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentExcludedWebsiteEntries>), (other.AgentExcludedWebsiteEntries as global::System.Collections.Generic.IEnumerable<IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentExcludedWebsiteEntries>)) && 
            object.Equals(AgentIdleTime, other.AgentIdleTime) && 
            object.Equals(AgentLaunchDarklyPollingIntervalDuration, other.AgentLaunchDarklyPollingIntervalDuration) && 
            (AgentLoggingEndpoint is null && other.AgentLoggingEndpoint is null || AgentLoggingEndpoint is not null && 
                AgentLoggingEndpoint.Equals(other.AgentLoggingEndpoint)) && 
            (AgentLoggingSecureEndpoint is null && other.AgentLoggingSecureEndpoint is null || 
                AgentLoggingSecureEndpoint is not null && 
                AgentLoggingSecureEndpoint.Equals(other.AgentLoggingSecureEndpoint)) && 
            (AgentLoggingToken is null && other.AgentLoggingToken is null || AgentLoggingToken is not null && 
                AgentLoggingToken.Equals(other.AgentLoggingToken)) && 
            ComparisonHelper.SequenceEqual((AgentWindowsApplicationEntries as global::System.Collections.Generic.IEnumerable<IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries>), (other.AgentWindowsApplicationEntries as global::System.Collections.Generic.IEnumerable<IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries>)) && 
            (AgentMetricsEndpoint is null && other.AgentMetricsEndpoint is null || AgentMetricsEndpoint is not null && 
                AgentMetricsEndpoint.Equals(other.AgentMetricsEndpoint)) && 
            object.Equals(AgentSqlDbFlushTime, other.AgentSqlDbFlushTime) && 
            (AgentTracingEndpoint is null && other.AgentTracingEndpoint is null || AgentTracingEndpoint is not null && 
                AgentTracingEndpoint.Equals(other.AgentTracingEndpoint)) && 
            ComparisonHelper.SequenceEqual((AgentWebsiteEntries as global::System.Collections.Generic.IEnumerable<IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries>), (other.AgentWebsiteEntries as global::System.Collections.Generic.IEnumerable<IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries>)) && 
            (Code is null && other.Code is null || Code is not null && Code.Equals(other.Code)) && 
            CustomerId.Equals(other.CustomerId) && 
            (global::System.Object.ReferenceEquals(FeedbackUrl, null) && global::System.Object.ReferenceEquals(other.FeedbackUrl, null) || FeedbackUrl is not null && 
                FeedbackUrl.Equals(other.FeedbackUrl)) && 
            (LaunchDarklyCustomerKey is null && other.LaunchDarklyCustomerKey is null || 
                LaunchDarklyCustomerKey is not null && 
                LaunchDarklyCustomerKey.Equals(other.LaunchDarklyCustomerKey)) && 
            (LaunchDarklyEnvironmentKey is null && other.LaunchDarklyEnvironmentKey is null || 
                LaunchDarklyEnvironmentKey is not null && 
                LaunchDarklyEnvironmentKey.Equals(other.LaunchDarklyEnvironmentKey)) && 
            (LogLevel is null && other.LogLevel is null || LogLevel is not null && 
                LogLevel.Equals(other.LogLevel)) && 
            (Name is null && other.Name is null || Name is not null && 
                Name.Equals(other.Name)) && 
            (global::System.Object.ReferenceEquals(SupportUrl, null) && global::System.Object.ReferenceEquals(other.SupportUrl, null) || SupportUrl is not null && 
                SupportUrl.Equals(other.SupportUrl)) && 
            (global::System.Object.ReferenceEquals(TimeServiceUrl, null) && global::System.Object.ReferenceEquals(other.TimeServiceUrl, null) || TimeServiceUrl is not null && 
                TimeServiceUrl.Equals(other.TimeServiceUrl));
    }
    
    public override bool Equals(object? obj)
    {
        if (obj is null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((GetCustomerSelfConfig_GetCustomerSelfConfig_CustomerConfig)obj);
    }
    
    public override int GetHashCode()
    {
        unchecked
        {
            int hash = 5;

            if (AgentAccessibilityCheckDurationInMinutes.HasValue)
            {
                hash ^= (397 * AgentAccessibilityCheckDurationInMinutes.GetHashCode());
            }

            if (AgentMinimumWindowsClientVersionSupported is not null)
            {
                hash ^= (397 * AgentMinimumWindowsClientVersionSupported.GetHashCode());
            }

            if (AgentMinimumWindowsClientVersionSupportedMessage is not null)
            {
                hash ^= (397 * AgentMinimumWindowsClientVersionSupportedMessage.GetHashCode());
            }

            if (AgentDelayAfterOutlookStartSeconds.HasValue)
            {
                hash ^= (397 * AgentDelayAfterOutlookStartSeconds.GetHashCode());
            }

            if (AgentOutlookDelayAfterRaldevanStartSeconds.HasValue)
            {
                hash ^= (397 * AgentOutlookDelayAfterRaldevanStartSeconds.GetHashCode());
            }

            if (AgentEntryMinimumDuration.HasValue)
            {
                hash ^= (397 * AgentEntryMinimumDuration.GetHashCode());
            }

            foreach (global::Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentExcludedWebsiteEntries item in AgentExcludedWebsiteEntries)
            {
                hash ^= (397 * item.GetHashCode());
            }

            if (AgentIdleTime.HasValue)
            {
                hash ^= (397 * AgentIdleTime.GetHashCode());
            }

            if (AgentLaunchDarklyPollingIntervalDuration.HasValue)
            {
                hash ^= (397 * AgentLaunchDarklyPollingIntervalDuration.GetHashCode());
            }

            if (AgentLoggingEndpoint is not null)
            {
                hash ^= (397 * AgentLoggingEndpoint.GetHashCode());
            }

            if (AgentLoggingSecureEndpoint is not null)
            {
                hash ^= (397 * AgentLoggingSecureEndpoint.GetHashCode());
            }

            if (AgentLoggingToken is not null)
            {
                hash ^= (397 * AgentLoggingToken.GetHashCode());
            }

            foreach (global::Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries item in AgentWindowsApplicationEntries)
            {
                hash ^= (397 * item.GetHashCode());
            }

            if (AgentMetricsEndpoint is not null)
            {
                hash ^= (397 * AgentMetricsEndpoint.GetHashCode());
            }

            if (AgentSqlDbFlushTime.HasValue)
            {
                hash ^= (397 * AgentSqlDbFlushTime.GetHashCode());
            }

            if (AgentTracingEndpoint is not null)
            {
                hash ^= (397 * AgentTracingEndpoint.GetHashCode());
            }

            foreach (global::Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries item in AgentWebsiteEntries)
            {
                hash ^= (397 * item.GetHashCode());
            }

            if (Code is not null)
            {
                hash ^= (397 * Code.GetHashCode());
            }

            hash ^= (397 * CustomerId.GetHashCode());

            if (FeedbackUrl is not null)
            {
                hash ^= (397 * FeedbackUrl.GetHashCode());
            }

            if (LaunchDarklyCustomerKey is not null)
            {
                hash ^= (397 * LaunchDarklyCustomerKey.GetHashCode());
            }

            if (LaunchDarklyEnvironmentKey is not null)
            {
                hash ^= (397 * LaunchDarklyEnvironmentKey.GetHashCode());
            }

            if (LogLevel.HasValue)
            {
                hash ^= (397 * LogLevel.GetHashCode());
            }

            if (Name is not null)
            {
                hash ^= (397 * Name.GetHashCode());
            }

            if (SupportUrl is not null)
            {
                hash ^= (397 * SupportUrl.GetHashCode());
            }

            if (TimeServiceUrl is not null)
            {
                hash ^= (397 * TimeServiceUrl.GetHashCode());
            }

            return hash;
        }
    }
}

[GeneratedCode("StrawberryShake", "15.1.12.0")]
public class GetCustomerSelfConfig_GetCustomerSelfConfig_AgentExcludedWebsiteEntries_AgentWebsiteEntry : global::System.IEquatable<GetCustomerSelfConfig_GetCustomerSelfConfig_AgentExcludedWebsiteEntries_AgentWebsiteEntry?>, IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentExcludedWebsiteEntries_AgentWebsiteEntry, IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentExcludedWebsiteEntries
{
    public GetCustomerSelfConfig_GetCustomerSelfConfig_AgentExcludedWebsiteEntries_AgentWebsiteEntry(
        string applicationName,
        string displayName)
    {
        ApplicationName = applicationName;
        DisplayName = displayName;
    }
    public string ApplicationName { get; }
    public string DisplayName { get; }

    public virtual bool Equals(GetCustomerSelfConfig_GetCustomerSelfConfig_AgentExcludedWebsiteEntries_AgentWebsiteEntry? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        if (other.GetType() != GetType())
        {
            return false;
        }

        return ApplicationName.Equals(other.ApplicationName) && 
            DisplayName.Equals(other.DisplayName);
    }
    
    public override bool Equals(object? obj)
    {
        if (obj is null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((GetCustomerSelfConfig_GetCustomerSelfConfig_AgentExcludedWebsiteEntries_AgentWebsiteEntry)obj);
    }
    
    public override int GetHashCode()
    {
        unchecked
        {
            int hash = 5;

            hash ^= (397 * ApplicationName.GetHashCode());

            hash ^= (397 * DisplayName.GetHashCode());

            return hash;
        }
    }
}

[GeneratedCode("StrawberryShake", "15.1.12.0")]
public class GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AgentApplicationEntry : global::System.IEquatable<GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AgentApplicationEntry?>, IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AgentApplicationEntry, IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries
{
    public GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AgentApplicationEntry(
        string process,
        string windowTitle,
        global::System.Nullable<int> titleBarPollingIntervalSeconds,
        global::System.Collections.Generic.IReadOnlyList<IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries>? accessibilitySignatureMetadataEntries,
        global::System.Collections.Generic.IReadOnlyList<string>? ignoreTitles,
        IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_SuggestedTaxonomy? suggestedTaxonomy,
        string? titleBarTemplate,
        string? descriptionTemplate,
        global::System.Nullable<bool> imageCapture)
    {
        Process = process;
        WindowTitle = windowTitle;
        TitleBarPollingIntervalSeconds = titleBarPollingIntervalSeconds;
        AccessibilitySignatureMetadataEntries = accessibilitySignatureMetadataEntries;
        IgnoreTitles = ignoreTitles;
        SuggestedTaxonomy = suggestedTaxonomy;
        TitleBarTemplate = titleBarTemplate;
        DescriptionTemplate = descriptionTemplate;
        ImageCapture = imageCapture;
    }
    public string Process { get; }
    public string WindowTitle { get; }
    public global::System.Nullable<int> TitleBarPollingIntervalSeconds { get; }
    public global::System.Collections.Generic.IReadOnlyList<IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries>? AccessibilitySignatureMetadataEntries { get; }
    public global::System.Collections.Generic.IReadOnlyList<string>? IgnoreTitles { get; }
    public IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_SuggestedTaxonomy? SuggestedTaxonomy { get; }
    public string? TitleBarTemplate { get; }
    public string? DescriptionTemplate { get; }
    public global::System.Nullable<bool> ImageCapture { get; }

    public virtual bool Equals(GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AgentApplicationEntry? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        if (other.GetType() != GetType())
        {
            return false;
        }

        return Process.Equals(other.Process) && 
            WindowTitle.Equals(other.WindowTitle) && 
            object.Equals(TitleBarPollingIntervalSeconds, other.TitleBarPollingIntervalSeconds) && 
            ComparisonHelper.SequenceEqual((AccessibilitySignatureMetadataEntries as global::System.Collections.Generic.IEnumerable<IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries>), (other.AccessibilitySignatureMetadataEntries as global::System.Collections.Generic.IEnumerable<IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries>)) && 
            ComparisonHelper.SequenceEqual((IgnoreTitles as global::System.Collections.Generic.IEnumerable<string>), (other.IgnoreTitles as global::System.Collections.Generic.IEnumerable<string>)) && 
            (SuggestedTaxonomy is null && other.SuggestedTaxonomy is null || SuggestedTaxonomy is not null && 
                SuggestedTaxonomy.Equals(other.SuggestedTaxonomy)) && 
            (TitleBarTemplate is null && other.TitleBarTemplate is null || TitleBarTemplate is not null && 
                TitleBarTemplate.Equals(other.TitleBarTemplate)) && 
            (DescriptionTemplate is null && other.DescriptionTemplate is null || 
                DescriptionTemplate is not null && 
                DescriptionTemplate.Equals(other.DescriptionTemplate)) && 
            object.Equals(ImageCapture, other.ImageCapture);
    }
    
    public override bool Equals(object? obj)
    {
        if (obj is null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AgentApplicationEntry)obj);
    }
    
    public override int GetHashCode()
    {
        unchecked
        {
            int hash = 5;

            hash ^= (397 * Process.GetHashCode());

            hash ^= (397 * WindowTitle.GetHashCode());

            if (TitleBarPollingIntervalSeconds.HasValue)
            {
                hash ^= (397 * TitleBarPollingIntervalSeconds.GetHashCode());
            }

            if (AccessibilitySignatureMetadataEntries is not null)
            {
                foreach (global::Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries item in AccessibilitySignatureMetadataEntries)
                {
                    hash ^= (397 * item.GetHashCode());
                }
            }

            if (IgnoreTitles is not null)
            {
                foreach (string item in IgnoreTitles)
                {
                    hash ^= (397 * item.GetHashCode());
                }
            }

            if (SuggestedTaxonomy is not null)
            {
                hash ^= (397 * SuggestedTaxonomy.GetHashCode());
            }

            if (TitleBarTemplate is not null)
            {
                hash ^= (397 * TitleBarTemplate.GetHashCode());
            }

            if (DescriptionTemplate is not null)
            {
                hash ^= (397 * DescriptionTemplate.GetHashCode());
            }

            if (ImageCapture.HasValue)
            {
                hash ^= (397 * ImageCapture.GetHashCode());
            }

            return hash;
        }
    }
}

[GeneratedCode("StrawberryShake", "15.1.12.0")]
public class GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_AgentWebsiteEntry : global::System.IEquatable<GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_AgentWebsiteEntry?>, IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_AgentWebsiteEntry, IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries
{
    public GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_AgentWebsiteEntry(
        string applicationName,
        string displayName,
        global::System.Collections.Generic.IReadOnlyList<IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_MetadataSignatures>? metadataSignatures,
        global::System.Collections.Generic.IReadOnlyList<string>? ignoreTitles,
        IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy? suggestedTaxonomy,
        string? titleBarTemplate,
        string? descriptionTemplate,
        string? group,
        global::System.Nullable<bool> imageCapture)
    {
        ApplicationName = applicationName;
        DisplayName = displayName;
        MetadataSignatures = metadataSignatures;
        IgnoreTitles = ignoreTitles;
        SuggestedTaxonomy = suggestedTaxonomy;
        TitleBarTemplate = titleBarTemplate;
        DescriptionTemplate = descriptionTemplate;
        Group = group;
        ImageCapture = imageCapture;
    }
    public string ApplicationName { get; }
    public string DisplayName { get; }
    public global::System.Collections.Generic.IReadOnlyList<IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_MetadataSignatures>? MetadataSignatures { get; }
    public global::System.Collections.Generic.IReadOnlyList<string>? IgnoreTitles { get; }
    public IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy? SuggestedTaxonomy { get; }
    public string? TitleBarTemplate { get; }
    public string? DescriptionTemplate { get; }
    public string? Group { get; }
    public global::System.Nullable<bool> ImageCapture { get; }

    public virtual bool Equals(GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_AgentWebsiteEntry? other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        if (other.GetType() != GetType())
        {
            return false;
        }

        return ApplicationName.Equals(other.ApplicationName) && 
            DisplayName.Equals(other.DisplayName) && 
            ComparisonHelper.SequenceEqual((MetadataSignatures as global::System.Collections.Generic.IEnumerable<IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_MetadataSignatures>), (other.MetadataSignatures as global::System.Collections.Generic.IEnumerable<IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_MetadataSignatures>)) && 
            ComparisonHelper.SequenceEqual((IgnoreTitles as global::System.Collections.Generic.IEnumerable<string>), (other.IgnoreTitles as global::System.Collections.Generic.IEnumerable<string>)) && 
            (SuggestedTaxonomy is null && other.SuggestedTaxonomy is null || SuggestedTaxonomy is not null && 
                SuggestedTaxonomy.Equals(other.SuggestedTaxonomy)) && 
            (TitleBarTemplate is null && other.TitleBarTemplate is null || TitleBarTemplate is not null && 
                TitleBarTemplate.Equals(other.TitleBarTemplate)) && 
            (DescriptionTemplate is null && other.DescriptionTemplate is null || 
                DescriptionTemplate is not null && 
                DescriptionTemplate.Equals(other.DescriptionTemplate)) && 
            (Group is null && other.Group is null || Group is not null && Group.Equals(other.Group)) && 
            object.Equals(ImageCapture, other.ImageCapture);
    }
    
    public override bool Equals(object? obj)
    {
        if (obj is null)
        {
            return false;
        }

        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_AgentWebsiteEntry)obj);
    }
    
    public override int GetHashCode()
    {
        unchecked
        {
            int hash = 5;

            hash ^= (397 * ApplicationName.GetHashCode());

            hash ^= (397 * DisplayName.GetHashCode());

            if (MetadataSignatures is not null)
            {
                foreach (global::Raldevan.Shared.Configuration.IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_MetadataSignatures item in MetadataSignatures)
                {
                    hash ^= (397 * item.GetHashCode());
                }
            }

            if (IgnoreTitles is not null)
            {
                foreach (string item in IgnoreTitles)
                {
                    hash ^= (397 * item.GetHashCode());
                }
            }

            if (SuggestedTaxonomy is not null)
            {
                hash ^= (397 * SuggestedTaxonomy.GetHashCode());
            }

            if (TitleBarTemplate is not null)
            {
                hash ^= (397 * TitleBarTemplate.GetHashCode());
            }

            if (DescriptionTemplate is not null)
            {
                hash ^= (397 * DescriptionTemplate.GetHashCode());
            }

            if (Group is not null)
            {
                hash ^= (397 * Group.GetHashCode());
            }

            if (ImageCapture.HasValue)
            {
                hash ^= (397 * ImageCapture.GetHashCode());
            }

            return hash;
        }
    }
}
