/*
 * Holds one metadata setting keyed by an accessibility signature, with optional and transient
 * flags.
 */
namespace Raldevan.Base.Models;

public class AccessibilitySignatureMetadataEntry
{
    public string AccessibilitySignature { get; set; }
    public string MetadataField { get; set; }
    public bool? NewActivity { get; set; }
    public bool Transient { get; set; }
}
