/*
 * Classifies along five axes, each a nullable enum so any axis can be left unset.
 */
using Raldevan.Base.Enums;

namespace Raldevan.Base.Interfaces
{
    public interface ITaxonomy
    {
        TaxonomyDomain? Domain { get; set; }
        TaxonomyCategory? Category { get; set; }
        TaxonomyTechnology? Technology { get; set; }
        TaxonomyMechanism? Mechanism { get; set; }

        TaxonomySource? Source { get; set; }
    }
}
