/*
 * Holds one accessibility signature entry as an immutable record: a required __typename plus three
 * optional values, each left null when absent. AgentApplicationEntryData carries a list of these.
 */
namespace Raldevan.Shared.Configuration.State
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public class AccessibilitySignatureMetadataEntryData
    {
        public AccessibilitySignatureMetadataEntryData(
            global::System.String __typename,
            global::System.String? accessibilitySignature = null,
            global::System.String? metadataField = null,
            global::System.Boolean? newActivity = default)
        {
            // Only __typename is checked, and a null value throws ArgumentNullException before any
            // property is set. Every other argument may be null.
            this.__typename = __typename ?? throw new global::System.ArgumentNullException(nameof(__typename));
            AccessibilitySignature = accessibilitySignature;
            MetadataField = metadataField;
            NewActivity = newActivity;
        }

        public global::System.String __typename { get; }

        public global::System.String? AccessibilitySignature { get; }

        public global::System.String? MetadataField { get; }

        public global::System.Boolean? NewActivity { get; }
    }
}
