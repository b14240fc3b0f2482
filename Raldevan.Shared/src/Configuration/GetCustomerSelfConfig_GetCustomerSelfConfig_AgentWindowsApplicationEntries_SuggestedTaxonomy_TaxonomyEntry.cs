/*
 * Five immutable strings describe one suggested taxonomy, compared by value, so two suggestions
 * with the same text act as the same key in sets and dictionaries. The object overload of Equals
 * delegates to the typed one after its own guards. GetHashCode uses the same five fields, so equal
 * instances hash the same.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Text.Json.Serialization;
namespace Raldevan.Shared.Configuration
{
    /// <summary>
    /// Exposed through both the specific entry interface and the general suggested-taxonomy
    /// interface.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public class GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_SuggestedTaxonomy_TaxonomyEntry : global::System.IEquatable<GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_SuggestedTaxonomy_TaxonomyEntry>, IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_SuggestedTaxonomy_TaxonomyEntry, IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_SuggestedTaxonomy
    {
        /// <summary>
        /// Stores the five arguments unchecked; nulls are allowed and take part in equality as
        /// values.
        /// </summary>
        public GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_SuggestedTaxonomy_TaxonomyEntry(
            global::System.String domain, 
            global::System.String source, 
            global::System.String category, 
            global::System.String technology,
            global::System.String mechanism)
        {
            Domain = domain;
            Source = source;
            Category = category;
            Technology = technology;
            Mechanism = mechanism;
        }
                    
        public global::System.String Domain { get; }
        
        public global::System.String Source { get; }
        
        public global::System.String Category { get; }
        
        public global::System.String Technology { get; }
        
        public global::System.String Mechanism { get; }
        
        public virtual global::System.Boolean Equals(global::Raldevan.Shared.Configuration.GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_SuggestedTaxonomy_TaxonomyEntry? other)
        {
            // Order of guards: null gives false, an identical reference gives true, and a
            // different runtime type, including a derived class, gives false.
            if (other is null)
            {
                return false;
            }
            
            if (global::System.Object.ReferenceEquals(this, other))
            {
                return true;
            }
            
            if ((other.GetType() != this.GetType()))
            {
                return false;
            }
            
            // Domain, Source, Category, Technology and Mechanism are compared in that order,
            // stopping at the first mismatch. Each pair matches if both sides are null or the
            // strings are ordinally equal, so case and trailing spaces matter.
            return (((((global::System.Object.Equals(Domain, other.Domain) || 
                (Domain != null && Domain.Equals(other.Domain))) && 
                (global::System.Object.Equals(Source, other.Source) || 
                (Source != null && Source.Equals(other.Source)))) && 
                (global::System.Object.Equals(Category, other.Category) || 
                (Category != null && Category.Equals(other.Category)))) && 
                (global::System.Object.Equals(Technology, other.Technology) || 
                (Technology != null && Technology.Equals(other.Technology)))) && 
                (global::System.Object.Equals(Mechanism, other.Mechanism) || 
                (Mechanism != null && Mechanism.Equals(other.Mechanism))));
        }
        
        public override global::System.Boolean Equals(global::System.Object? obj)
        {
            if (obj is null)
            {
                return false;
            }
            
            if (global::System.Object.ReferenceEquals(this, obj))
            {
                return true;
            }
            
            // After this check the cast below cannot throw.
            if ((obj.GetType() != this.GetType()))
            {
                return false;
            }
            
            return Equals(
                (global::Raldevan.Shared.Configuration.GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_SuggestedTaxonomy_TaxonomyEntry)obj);
        }
        
        public override global::System.Int32 GetHashCode()
        {
            unchecked
            {
                // Each non-null field contributes 397 times its string hash by XOR to a seed of 5,
                // wrapping on overflow under unchecked. All fields share one multiplier, so
                // Category "A" with Technology "B" hashes the same as Category "B" with Technology
                // "A". Equals then tells the two apart.
                int hashCode = 5;
                
                if (Domain is not null)
                {
                    hashCode ^= (397 * Domain.GetHashCode());
                }
                
                if (Source is not null)
                {
                    hashCode ^= (397 * Source.GetHashCode());
                }
                
                if (Category is not null)
                {
                    hashCode ^= (397 * Category.GetHashCode());
                }
                
                if (Technology is not null)
                {
                    hashCode ^= (397 * Technology.GetHashCode());
                }                
                
                if (Mechanism is not null)
                {
                    hashCode ^= (397 * Mechanism.GetHashCode());
                }
                
                return hashCode;
            }
        }
    }
}
