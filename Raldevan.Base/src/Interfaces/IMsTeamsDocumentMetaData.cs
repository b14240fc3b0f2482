/*
 * A Teams document's settable title and non-nullable TaxonomyTechnology value.
 */
using Raldevan.Base.Enums;

namespace Raldevan.Base.Interfaces
{
    public interface IMsTeamsDocumentMetaData
    {
        string Title { get; set; }
        TaxonomyTechnology Technology { get; set; }
    }
}
