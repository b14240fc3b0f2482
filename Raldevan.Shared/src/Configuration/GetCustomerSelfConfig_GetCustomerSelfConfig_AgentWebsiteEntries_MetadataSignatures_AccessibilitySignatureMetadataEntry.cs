/*
 * Holds one immutable record of three values (an accessibility signature, a metadata field and an
 * optional new-activity flag) and gives it value equality. Two instances are equal when they have
 * the same runtime type and matching values. The hash is built from exactly the values Equals
 * compares, so equal instances always hash alike. Values are set once by the constructor and only
 * read afterwards.
 */
using System;
using System.CodeDom.Compiler;
using System.Text.Json.Serialization;
namespace Raldevan.Shared.Configuration
{
    /// <summary>
    /// One object serves callers typed against either of the two interfaces it implements.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public class GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_MetadataSignatures_AccessibilitySignatureMetadataEntry : global::System.IEquatable<GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_MetadataSignatures_AccessibilitySignatureMetadataEntry>, IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_MetadataSignatures_AccessibilitySignatureMetadataEntry, IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_MetadataSignatures
    {
        /// <summary>
        /// Stores the arguments as given without checking them, so null strings and a null flag are
        /// kept and later treated as ordinary values by Equals and GetHashCode.
        /// </summary>
        public GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_MetadataSignatures_AccessibilitySignatureMetadataEntry(global::System.String accessibilitySignature, global::System.String metadataField, global::System.Nullable<Boolean> newActivity)
        {
            AccessibilitySignature = accessibilitySignature;
            MetadataField = metadataField;
            NewActivity = newActivity;
        }
                    
        public global::System.String AccessibilitySignature { get; }
        
        public global::System.String MetadataField { get; }
        
        public global::System.Nullable<Boolean> NewActivity { get; }
        
        public virtual global::System.Boolean Equals(global::Raldevan.Shared.Configuration.GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_MetadataSignatures_AccessibilitySignatureMetadataEntry? other)
        {
            // Checks run cheapest first: null, then same reference, then exact runtime type.
            // Because of the type check, a derived-class instance never equals a base instance
            // even when every value matches.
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
            
            // Strings match when both are null or both hold the same characters under ordinal,
            // case-sensitive comparison. The nullable flag goes through Object.Equals, so null
            // matches only null and a null flag never equals false.
            return (((global::System.Object.Equals(AccessibilitySignature, other.AccessibilitySignature) || 
                (AccessibilitySignature != null && AccessibilitySignature.Equals(other.AccessibilitySignature))) && 
                (global::System.Object.Equals(MetadataField, other.MetadataField) || 
                (MetadataField != null && MetadataField.Equals(other.MetadataField)))) && 
                global::System.Object.Equals(NewActivity, other.NewActivity));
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
            
            if ((obj.GetType() != this.GetType()))
            {
                return false;
            }
            
            // The runtime-type check above guarantees this cast succeeds.
            return Equals(
                (global::Raldevan.Shared.Configuration.GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWebsiteEntries_MetadataSignatures_AccessibilitySignatureMetadataEntry)obj);
        }
        
        public override global::System.Int32 GetHashCode()
        {
            unchecked
            {
                // Each present value XORs in 397 times its hash, starting from 5, and unchecked
                // lets the product wrap on overflow. Example: with only NewActivity = true set,
                // the hash is 5 ^ (397 * 1) = 392. A false flag adds 397 * 0 and leaves 5, the
                // same as null.
                int hashCode = 5;
                
                if (AccessibilitySignature is not null)
                {
                    hashCode ^= (397 * AccessibilitySignature.GetHashCode());
                }
                
                if (MetadataField is not null)
                {
                    hashCode ^= (397 * MetadataField.GetHashCode());
                }
                
                if (NewActivity.HasValue)
                {
                    hashCode ^= (397 * NewActivity.GetHashCode());
                }
                
                return hashCode;
            }
        }
    }
}
