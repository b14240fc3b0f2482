/*
 * Carries four global agent settings as one immutable object with value equality: an optional
 * refresh interval and three strings for a logging endpoint, a secure endpoint and a token. Equals
 * and GetHashCode both cover all four values. Comparing a freshly built instance with a held one
 * therefore tells whether any value differs.
 */
using System;
using System.CodeDom.Compiler;
using System.Text.Json.Serialization;
namespace Raldevan.Shared.Configuration
{
    /// <summary>
    /// A single object implements both the GlobalConfig interface and the wider GetGlobalConfig
    /// result interface.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public class GetGlobalConfig_GetGlobalConfig_GlobalConfig : global::System.IEquatable<GetGlobalConfig_GetGlobalConfig_GlobalConfig>, IGetGlobalConfig_GetGlobalConfig_GlobalConfig, IGetGlobalConfig_GetGlobalConfig
    {
        /// <summary>
        /// Every argument may be null; the constructor stores them without checks or conversion.
        /// </summary>
        public GetGlobalConfig_GetGlobalConfig_GlobalConfig(
            global::System.Nullable<Double> agentConfigurationRefreshInterval, 
            global::System.String agentLoggingEndpoint, 
            global::System.String agentLoggingSecureEndpoint, 
            global::System.String agentLoggingToken)
        {
            AgentConfigurationRefreshInterval = agentConfigurationRefreshInterval;
            AgentLoggingEndpoint = agentLoggingEndpoint;
            AgentLoggingSecureEndpoint = agentLoggingSecureEndpoint;
            AgentLoggingToken = agentLoggingToken;
        }
                    
        public global::System.Nullable<Double> AgentConfigurationRefreshInterval { get; }
        
        public global::System.String AgentLoggingEndpoint { get; }
        
        public global::System.String AgentLoggingSecureEndpoint { get; }
        
        public global::System.String AgentLoggingToken { get; }
        
        public virtual global::System.Boolean Equals(global::Raldevan.Shared.Configuration.GetGlobalConfig_GetGlobalConfig_GlobalConfig? other)
        {
            // Rejects null, accepts the same reference, then rejects any other runtime type,
            // derived classes included.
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
            
            // The interval is compared first through Object.Equals, so null matches only null and,
            // by Double.Equals, NaN matches NaN. The three strings then match when both are null
            // or ordinally equal, and the first mismatch ends the check.
            return (((global::System.Object.Equals(AgentConfigurationRefreshInterval, other.AgentConfigurationRefreshInterval) && 
                (global::System.Object.Equals(AgentLoggingEndpoint, other.AgentLoggingEndpoint) || 
                (AgentLoggingEndpoint != null && AgentLoggingEndpoint.Equals(other.AgentLoggingEndpoint)))) && 
                (global::System.Object.Equals(AgentLoggingSecureEndpoint, other.AgentLoggingSecureEndpoint) || 
                (AgentLoggingSecureEndpoint != null && AgentLoggingSecureEndpoint.Equals(other.AgentLoggingSecureEndpoint)))) && 
                (global::System.Object.Equals(AgentLoggingToken, other.AgentLoggingToken) || 
                (AgentLoggingToken != null && AgentLoggingToken.Equals(other.AgentLoggingToken))));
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
            
            // Makes the following cast to this exact type unable to fail.
            if ((obj.GetType() != this.GetType()))
            {
                return false;
            }
            
            return Equals(
                (global::Raldevan.Shared.Configuration.GetGlobalConfig_GetGlobalConfig_GlobalConfig)obj);
        }
        
        public override global::System.Int32 GetHashCode()
        {
            unchecked
            {
                // Seed 5, then 397 times each present value's hash XORed in, wrapping on overflow
                // because of unchecked. Null values add nothing, so a config with every value null
                // hashes to exactly 5.
                int hashCode = 5;
                
                if (AgentConfigurationRefreshInterval.HasValue)
                {
                    hashCode ^= (397 * AgentConfigurationRefreshInterval.GetHashCode());
                }
                
                if (AgentLoggingEndpoint is not null)
                {
                    hashCode ^= (397 * AgentLoggingEndpoint.GetHashCode());
                }
                
                if (AgentLoggingSecureEndpoint is not null)
                {
                    hashCode ^= (397 * AgentLoggingSecureEndpoint.GetHashCode());
                }
                
                if (AgentLoggingToken is not null)
                {
                    hashCode ^= (397 * AgentLoggingToken.GetHashCode());
                }
                
                return hashCode;
            }
        }
    }
}
