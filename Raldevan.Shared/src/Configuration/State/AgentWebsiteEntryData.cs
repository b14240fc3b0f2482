/*
 * Holds one website-matching entry as an immutable value: the constructor demands a non-null
 * type-name tag and assigns each remaining argument to a get-only property, which nothing can
 * change afterwards. Nested metadata signatures and the suggested taxonomy are held as the objects
 * passed in.
 */
using System.CodeDom.Compiler;

namespace Raldevan.Shared.Configuration.State
{
    /// <summary>
    /// A pattern for matching websites
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public class AgentWebsiteEntryData 
    {
        /// <summary>
        /// Every argument except __typename defaults to null, so a caller can pass only the tag and
        /// name the fields it has; a null property means the value was not supplied.
        /// </summary>
        public AgentWebsiteEntryData(
            string __typename
            , string? applicationName = default
            , string? displayName = default
            , global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.State.AccessibilitySignatureMetadataEntryData>? metadataSignatures = default
            , global::System.Collections.Generic.IReadOnlyList<string>? ignoreTitles = default
            , global::Raldevan.Shared.Configuration.State.TaxonomyEntryData? suggestedTaxonomy = default
            , string? titleBarTemplate = default
            , string? descriptionTemplate = default
            , string? group = default
            , bool? imageCapture = default
        )        
        {
            // This is the only check; a null tag throws before any property is set, so no
            // half-built entry is ever returned.
            if(__typename == null)
            {
                throw new global::System.ArgumentNullException(nameof(__typename));
            }
            
            this.__typename = __typename;
            this.ApplicationName = applicationName;
            this.DisplayName = displayName;
            this.MetadataSignatures = metadataSignatures;
            this.IgnoreTitles = ignoreTitles;
            this.SuggestedTaxonomy = suggestedTaxonomy;
            this.TitleBarTemplate = titleBarTemplate;
            this.DescriptionTemplate = descriptionTemplate;
            this.Group = group;
            this.ImageCapture = imageCapture;
        }

        public string __typename { get; }

        public string? ApplicationName { get; }

        public string? DisplayName { get; }

        /// <summary>
        /// Null and an empty list are different states, so readers must test for null before
        /// enumerating.
        /// </summary>
        public global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.State.AccessibilitySignatureMetadataEntryData>? MetadataSignatures { get; }

        public global::System.Collections.Generic.IReadOnlyList<string>? IgnoreTitles { get; }

        public global::Raldevan.Shared.Configuration.State.TaxonomyEntryData? SuggestedTaxonomy { get; }

        public string? TitleBarTemplate { get; }

        public string? DescriptionTemplate { get; }

        public string? Group { get; }

        /// <summary>
        /// A three-state flag: null is not false, so readers choose their own default when it is
        /// absent.
        /// </summary>
        public bool? ImageCapture { get; }
    }
}
