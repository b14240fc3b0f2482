/*
 * Immutable value holding an accessibility signature, a metadata field and an optional
 * new-activity flag, compared by value. Equals needs the same runtime type and equal fields.
 * GetHashCode hashes those same fields, so equal instances always share a hash. The constructor is
 * the only place the values are set.
 */
using System;
using System.CodeDom.Compiler;
using System.Text.Json.Serialization;
namespace Raldevan.Shared.Configuration
{
    /// <summary>
    /// Usable through the specific metadata-entry interface or the wider metadata-entries
    /// interface.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public class GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries_AccessibilitySignatureMetadataEntry : global::System.IEquatable<GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries_AccessibilitySignatureMetadataEntry>, IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries_AccessibilitySignatureMetadataEntry, IGetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries
    {
        /// <summary>
        /// Accepts null for every argument and stores it unchanged; nothing is trimmed or
        /// validated.
        /// </summary>
        public GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries_AccessibilitySignatureMetadataEntry(global::System.String accessibilitySignature, global::System.String metadataField, global::System.Nullable<Boolean> newActivity)
        {
            AccessibilitySignature = accessibilitySignature;
            MetadataField = metadataField;
            NewActivity = newActivity;
        }
                    
        public global::System.String AccessibilitySignature { get; }
        
        public global::System.String MetadataField { get; }
        
        public global::System.Nullable<Boolean> NewActivity { get; }
        
        public virtual global::System.Boolean Equals(global::Raldevan.Shared.Configuration.GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries_AccessibilitySignatureMetadataEntry? other)
        {
            // Null is never equal, the same reference always is, and differing runtime types are
            // rejected before any field is read.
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
            
            // Two null strings count as equal, a null and a non-null do not, and otherwise string
            // comparison is ordinal. Boxing the flags through Object.Equals makes null match only
            // null, so a null flag never equals false.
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
            
            // Guarantees the cast in the next statement is valid.
            if ((obj.GetType() != this.GetType()))
            {
                return false;
            }
            
            return Equals(
                (global::Raldevan.Shared.Configuration.GetCustomerSelfConfig_GetCustomerSelfConfig_AgentWindowsApplicationEntries_AccessibilitySignatureMetadataEntries_AccessibilitySignatureMetadataEntry)obj);
        }
        
        public override global::System.Int32 GetHashCode()
        {
            unchecked
            {
                // Hash starts at 5 and XORs in 397 times each present value's hash; unchecked
                // arithmetic wraps on overflow. With MetadataField null and NewActivity false, the
                // flag adds 397 * 0 = 0, so the hash depends only on AccessibilitySignature.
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
