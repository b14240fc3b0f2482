/*
 * Email enrichment kinds numbered 0 to 2, so default(EmailEnrichmentType) is CloudExchange.
 */
namespace Raldevan.Base.Enums;
#pragma warning disable CA1069
public enum EmailEnrichmentType
{
    CloudExchange,
    Desktop,
    Uninitialized
}
#pragma warning restore CA1069
