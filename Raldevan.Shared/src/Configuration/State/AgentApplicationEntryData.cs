/*
 * Describes one application entry as an immutable record in which every value except __typename is
 * optional. It nests other records from this namespace: a list of
 * AccessibilitySignatureMetadataEntryData and one TaxonomyEntryData. Once it is built, a single
 * instance carries the whole tree for that entry.
 */
namespace Raldevan.Shared.Configuration.State
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public class AgentApplicationEntryData
    {
        public AgentApplicationEntryData(
            global::System.String __typename,
            global::System.String? process = null,
            global::System.String? windowTitle = null,
            global::System.Int32? titleBarPollingIntervalSeconds = default,
            global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.State.AccessibilitySignatureMetadataEntryData>? accessibilitySignatureMetadataEntries = null,
            global::System.Collections.Generic.IReadOnlyList<global::System.String>? ignoreTitles = null,
            global::Raldevan.Shared.Configuration.State.TaxonomyEntryData? suggestedTaxonomy = null,
            global::System.String? titleBarTemplate = null,
            global::System.String? descriptionTemplate = null,
            global::System.Boolean? imageCapture = default)
        {
            // A null __typename throws ArgumentNullException. Omitted optional arguments default
            // to null, so callers must read null as unset rather than as false, zero or an empty
            // list.
            this.__typename = __typename ?? throw new global::System.ArgumentNullException(nameof(__typename));
            Process = process;
            WindowTitle = windowTitle;
            TitleBarPollingIntervalSeconds = titleBarPollingIntervalSeconds;
            // Both lists are stored by reference and not copied. If a caller later changes the
            // collection behind one of them, this object shows the change.
            AccessibilitySignatureMetadataEntries = accessibilitySignatureMetadataEntries;
            IgnoreTitles = ignoreTitles;
            SuggestedTaxonomy = suggestedTaxonomy;
            TitleBarTemplate = titleBarTemplate;
            DescriptionTemplate = descriptionTemplate;
            ImageCapture = imageCapture;
        }

        public global::System.String __typename { get; }

        public global::System.String? Process { get; }

        public global::System.String? WindowTitle { get; }

        /// <summary>
        /// The value is a nullable Int32, so null means no interval was supplied, which is not the
        /// same as an explicit 0.
        /// </summary>
        public global::System.Int32? TitleBarPollingIntervalSeconds { get; }

        public global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.State.AccessibilitySignatureMetadataEntryData>? AccessibilitySignatureMetadataEntries { get; }

        public global::System.Collections.Generic.IReadOnlyList<global::System.String>? IgnoreTitles { get; }

        public global::Raldevan.Shared.Configuration.State.TaxonomyEntryData? SuggestedTaxonomy { get; }

        public global::System.String? TitleBarTemplate { get; }

        public global::System.String? DescriptionTemplate { get; }

        /// <summary>
        /// A three-state flag: true, false, or null when unset.
        /// </summary>
        public global::System.Boolean? ImageCapture { get; }
    }
}
