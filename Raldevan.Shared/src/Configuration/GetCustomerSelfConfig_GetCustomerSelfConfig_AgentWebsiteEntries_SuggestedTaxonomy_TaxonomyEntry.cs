/*
 * Represents one taxonomy suggestion as five immutable strings (domain, source, category,
 * technology, mechanism) with value semantics. Two suggestions with identical text compare equal
 * and produce the same hash, so they behave as one key in hash-based collections. Equals(object)
 * funnels into the typed Equals after its own guards. GetHashCode reads exactly the fields Equals
 * compares, which keeps the two consistent.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Text.Json.Serialization;
namespace Raldevan.Shared.Configuration
{
    /// <summary>
    /// Instances satisfy the specific entry interface and the broader suggested-taxonomy interface
    /// alike.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public class GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy_TaxonomyEntry : global::System.IEquatable<GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy_TaxonomyEntry>, IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy_TaxonomyEntry, IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy
    {
        /// <summary>
        /// No argument is validated; any of the five strings may be null and is stored exactly as
        /// passed.
        /// </summary>
        public GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy_TaxonomyEntry(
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
        
        public virtual global::System.Boolean Equals(global::Raldevan.Shared.Configuration.GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy_TaxonomyEntry? other)
        {
            // Rejects null, accepts the same reference, and then demands the exact same runtime
            // type before comparing fields, so a subclass instance is never equal to a base one.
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
            
            // Fields are compared in declaration order and && stops at the first mismatch. Each
            // pair matches when both are null or both hold ordinally equal strings, so "Web" and
            // "web" differ.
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
            
            // Repeats the typed overload's guards here so the cast below cannot fail.
            if ((obj.GetType() != this.GetType()))
            {
                return false;
            }
            
            return Equals(
                (global::Raldevan.Shared.Configuration.GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_SuggestedTaxonomy_TaxonomyEntry)obj);
        }
        
        public override global::System.Int32 GetHashCode()
        {
            unchecked
            {
                // Null fields add nothing; each other field XORs in 397 times its string hash,
                // starting from 5. Every field uses the same multiplier and XOR ignores order, so
                // swapping two values between fields keeps the hash, and two fields holding the
                // same text cancel each other out. Equals still separates such instances.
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
