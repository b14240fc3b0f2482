/*
 * Holds a five-part classification (domain, source, category, technology and mechanism) as an
 * immutable record. AgentApplicationEntryData exposes one of these as its SuggestedTaxonomy.
 */
namespace Raldevan.Shared.Configuration.State
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public class TaxonomyEntryData
    {
        public TaxonomyEntryData(
            global::System.String __typename,
            global::System.String? domain = null,
            global::System.String? source = null,
            global::System.String? category = null,
            global::System.String? technology = null,
            global::System.String? mechanism = null)
        {
            // Only __typename is required, and a null value throws ArgumentNullException. Any
            // subset of the five strings may be null, so a partial classification is still a valid
            // instance.
            this.__typename = __typename ?? throw new global::System.ArgumentNullException(nameof(__typename));
            Domain = domain;
            Source = source;
            Category = category;
            Technology = technology;
            Mechanism = mechanism;
        }

        public global::System.String __typename { get; }

        public global::System.String? Domain { get; }

        public global::System.String? Source { get; }

        public global::System.String? Category { get; }

        public global::System.String? Technology { get; }

        public global::System.String? Mechanism { get; }
    }
}
