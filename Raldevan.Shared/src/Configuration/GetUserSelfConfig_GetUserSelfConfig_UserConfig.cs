/*
 * Holds the per-user agent configuration as one immutable object. It contains timing settings, a
 * capture switch, a log level, customer and user identifiers, a time zone, and three lists of
 * excluded-website, Windows-application and website entries. Equals compares every field, using
 * StrawberryShake's sequence comparison for the lists, and GetHashCode folds in the same fields.
 * CustomerId and UserId are dereferenced without null checks in both methods, so they must be set
 * before instances are compared or hashed. Every other value may be null.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Text.Json.Serialization;
namespace Raldevan.Shared.Configuration
{
    /// <summary>
    /// One instance serves both as the UserConfig interface and as the wider GetUserSelfConfig
    /// result interface.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public class GetUserSelfConfig_GetUserSelfConfig_UserConfig : global::System.IEquatable<GetUserSelfConfig_GetUserSelfConfig_UserConfig>, IGetUserSelfConfig_GetUserSelfConfig_UserConfig, IGetUserSelfConfig_GetUserSelfConfig
    {
        /// <summary>
        /// Parameters map one-to-one onto the properties. The three lists may be null and are kept
        /// as the given references; this constructor makes no copy.
        /// </summary>
        public GetUserSelfConfig_GetUserSelfConfig_UserConfig(
            global::System.Nullable<Double> agentAccessibilityCheckDurationInMinutes, 
            global::System.Nullable<Int32> agentDelayAfterOutlookStartSeconds, 
            global::System.Nullable<Int32> agentOutlookDelayAfterRaldevanStartSeconds, 
            global::System.Nullable<Double> agentEntryMinimumDuration, 
            global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentExcludedWebsiteEntries>? agentExcludedWebsiteEntries, 
            global::System.Nullable<Double> agentIdleTime, 
            global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries>? agentWindowsApplicationEntries, 
            global::System.Nullable<Double> agentSqlDbFlushTime, 
            global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries>? agentWebsiteEntries, 
            global::System.String customerId, 
            global::System.Nullable<Boolean> enableCapture, 
            global::System.Nullable<global::Raldevan.Shared.Configuration.LogLevel> logLevel, 
            global::System.Nullable<Int32> minimumActivityDurationSeconds, 
            global::System.Nullable<Int32> openTimeDurationSeconds, 
            global::System.String timezone, 
            global::System.String userId)
        {
            // Nothing is validated here, so a null customerId or userId is accepted at
            // construction and only surfaces when Equals or GetHashCode dereferences it.
            AgentAccessibilityCheckDurationInMinutes = agentAccessibilityCheckDurationInMinutes;
            AgentDelayAfterOutlookStartSeconds = agentDelayAfterOutlookStartSeconds;
            AgentOutlookDelayAfterRaldevanStartSeconds = agentOutlookDelayAfterRaldevanStartSeconds;
            AgentEntryMinimumDuration = agentEntryMinimumDuration;
            AgentExcludedWebsiteEntries = agentExcludedWebsiteEntries;
            AgentIdleTime = agentIdleTime;
            AgentWindowsApplicationEntries = agentWindowsApplicationEntries;
            AgentSqlDbFlushTime = agentSqlDbFlushTime;
            AgentWebsiteEntries = agentWebsiteEntries;
            CustomerId = customerId;
            EnableCapture = enableCapture;
            LogLevel = logLevel;
            MinimumActivityDurationSeconds = minimumActivityDurationSeconds;
            OpenTimeDurationSeconds = openTimeDurationSeconds;
            Timezone = timezone;
            UserId = userId;
        }
                    
        public global::System.Nullable<Double> AgentAccessibilityCheckDurationInMinutes { get; }
        
        public global::System.Nullable<Int32> AgentDelayAfterOutlookStartSeconds { get; }
        
        public global::System.Nullable<Int32> AgentOutlookDelayAfterRaldevanStartSeconds { get; }
        
        public global::System.Nullable<Double> AgentEntryMinimumDuration { get; }
        
        /// <summary>
        /// A null list and an empty list both add nothing to the hash, because the loop in
        /// GetHashCode only runs over present elements.
        /// </summary>
        public global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentExcludedWebsiteEntries>? AgentExcludedWebsiteEntries { get; }
        
        public global::System.Nullable<Double> AgentIdleTime { get; }
        
        public global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries>? AgentWindowsApplicationEntries { get; }
        
        public global::System.Nullable<Double> AgentSqlDbFlushTime { get; }
        
        public global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries>? AgentWebsiteEntries { get; }
        
        /// <summary>
        /// Required to be non-null: Equals calls CustomerId.Equals and GetHashCode calls
        /// CustomerId.GetHashCode directly, so a null value throws NullReferenceException.
        /// </summary>
        public global::System.String CustomerId { get; }
        
        public global::System.Nullable<Boolean> EnableCapture { get; }
        
        public global::System.Nullable<global::Raldevan.Shared.Configuration.LogLevel> LogLevel { get; }
        
        public global::System.Nullable<Int32> MinimumActivityDurationSeconds { get; }
        
        public global::System.Nullable<Int32> OpenTimeDurationSeconds { get; }
        
        /// <summary>
        /// Unlike CustomerId and UserId, Timezone may be null; both Equals and GetHashCode check it
        /// before use.
        /// </summary>
        public global::System.String Timezone { get; }
        
        public global::System.String UserId { get; }
        
        public virtual global::System.Boolean Equals(global::Raldevan.Shared.Configuration.GetUserSelfConfig_GetUserSelfConfig_UserConfig? other)
        {
            // Null, same reference and runtime type are checked first, so field comparison only
            // ever runs between two instances of exactly this class.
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
            
            // Fields are compared in constructor order and && stops at the first difference.
            // Nullable numbers and the capture flag go through Object.Equals, so null matches only
            // null, and the lists go through StrawberryShake's SequenceEqual rather than a
            // reference comparison. LogLevel matches when both sides lack a value or both hold the
            // same value. Timezone tolerates null on both sides.
            return ((((((((((((global::System.Object.Equals(AgentAccessibilityCheckDurationInMinutes, other.AgentAccessibilityCheckDurationInMinutes) && 
                global::System.Object.Equals(AgentDelayAfterOutlookStartSeconds, other.AgentDelayAfterOutlookStartSeconds)) && 
                global::System.Object.Equals(AgentOutlookDelayAfterRaldevanStartSeconds, other.AgentOutlookDelayAfterRaldevanStartSeconds)) && 
                global::System.Object.Equals(AgentEntryMinimumDuration, other.AgentEntryMinimumDuration)) && 
                StrawberryShake.Internal.ComparisonHelper.SequenceEqual<global::Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentExcludedWebsiteEntries>(AgentExcludedWebsiteEntries, other.AgentExcludedWebsiteEntries)) && 
                global::System.Object.Equals(AgentIdleTime, other.AgentIdleTime)) && 
                StrawberryShake.Internal.ComparisonHelper.SequenceEqual<global::Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWindowsApplicationEntries>(AgentWindowsApplicationEntries, other.AgentWindowsApplicationEntries)) && 
                global::System.Object.Equals(AgentSqlDbFlushTime, other.AgentSqlDbFlushTime)) && 
                StrawberryShake.Internal.ComparisonHelper.SequenceEqual<global::Raldevan.Shared.Configuration.IGetUserSelfConfig_GetUserSelfConfig_AgentWebsiteEntries>(AgentWebsiteEntries, other.AgentWebsiteEntries)) && 
                CustomerId.Equals(other.CustomerId)) && 
                global::System.Object.Equals(EnableCapture, other.EnableCapture)) && 
                (((!LogLevel.HasValue && !other.LogLevel.HasValue) || 
                (LogLevel.HasValue && LogLevel.Equals(other.LogLevel))) && 
                (global::System.Object.Equals(MinimumActivityDurationSeconds, other.MinimumActivityDurationSeconds) && 
                global::System.Object.Equals(OpenTimeDurationSeconds, other.OpenTimeDurationSeconds)) && 
                (global::System.Object.Equals(Timezone, other.Timezone) || 
                (Timezone != null && Timezone.Equals(other.Timezone))))) && 
                UserId.Equals(other.UserId));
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
            
            // Ensures the cast below targets an object of exactly this type.
            if ((obj.GetType() != this.GetType()))
            {
                return false;
            }
            
            return Equals(
                (global::Raldevan.Shared.Configuration.GetUserSelfConfig_GetUserSelfConfig_UserConfig)obj);
        }
        
        public override global::System.Int32 GetHashCode()
        {
            unchecked
            {
                // Seed 5, then each present value XORs in 397 times its hash, with unchecked
                // letting products wrap. Example: OpenTimeDurationSeconds = 30 contributes 397 *
                // 30 = 11910, since an Int32 hashes to its own value.
                int hashCode = 5;
                
                if (AgentAccessibilityCheckDurationInMinutes.HasValue)
                {
                    hashCode ^= (397 * AgentAccessibilityCheckDurationInMinutes.GetHashCode());
                }
                
                if (AgentDelayAfterOutlookStartSeconds.HasValue)
                {
                    hashCode ^= (397 * AgentDelayAfterOutlookStartSeconds.GetHashCode());
                }
                
                if (AgentOutlookDelayAfterRaldevanStartSeconds.HasValue)
                {
                    hashCode ^= (397 * AgentOutlookDelayAfterRaldevanStartSeconds.GetHashCode());
                }
                
                if (AgentEntryMinimumDuration.HasValue)
                {
                    hashCode ^= (397 * AgentEntryMinimumDuration.GetHashCode());
                }
                
                if (AgentExcludedWebsiteEntries is not null)
                {
                    // Every list element is folded in with the same multiplier, so reordering the
                    // list leaves the hash unchanged, and an element appearing twice adds two
                    // equal terms that cancel.
                    foreach (var item in AgentExcludedWebsiteEntries)
                    {
                        hashCode ^= (397 * item.GetHashCode());
                    }
                }
                
                if (AgentIdleTime.HasValue)
                {
                    hashCode ^= (397 * AgentIdleTime.GetHashCode());
                }
                
                if (AgentWindowsApplicationEntries is not null)
                {
                    foreach (var item in AgentWindowsApplicationEntries)
                    {
                        hashCode ^= (397 * item.GetHashCode());
                    }
                }
                
                if (AgentSqlDbFlushTime.HasValue)
                {
                    hashCode ^= (397 * AgentSqlDbFlushTime.GetHashCode());
                }
                
                if (AgentWebsiteEntries is not null)
                {
                    foreach (var item in AgentWebsiteEntries)
                    {
                        hashCode ^= (397 * item.GetHashCode());
                    }
                }
                
                // No null check: CustomerId always enters the hash, and a null value throws here.
                hashCode ^= (397 * CustomerId.GetHashCode());
                
                // A false flag adds 397 * 0 = 0, so false and null give the same hash term even
                // though Equals tells them apart.
                if (EnableCapture.HasValue)
                {
                    hashCode ^= (397 * EnableCapture.GetHashCode());
                }
                
                if (LogLevel.HasValue)
                {
                    hashCode ^= (397 * LogLevel.GetHashCode());
                }
                
                if (MinimumActivityDurationSeconds.HasValue)
                {
                    hashCode ^= (397 * MinimumActivityDurationSeconds.GetHashCode());
                }
                
                if (OpenTimeDurationSeconds.HasValue)
                {
                    hashCode ^= (397 * OpenTimeDurationSeconds.GetHashCode());
                }
                
                if (Timezone is not null)
                {
                    hashCode ^= (397 * Timezone.GetHashCode());
                }
                
                // As with CustomerId, UserId must be non-null or this line throws.
                hashCode ^= (397 * UserId.GetHashCode());
                
                return hashCode;
            }
        }
    }
}
