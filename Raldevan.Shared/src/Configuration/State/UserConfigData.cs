/*
 * Holds per-user agent configuration as an immutable record and is the root that ties the other
 * records in this namespace together. It carries lists of application entries and website entries,
 * alongside scalar timing, capture and identity settings. The constructor takes every value at
 * once, and none can change afterward, so a new configuration means a new instance. Only
 * __typename is mandatory and every other value is nullable, so consumers must treat null as not
 * provided.
 */
namespace Raldevan.Shared.Configuration.State
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public class UserConfigData
    {
        public UserConfigData(
            global::System.String __typename,
            global::System.Double? agentAccessibilityCheckDurationInMinutes = default,
            global::System.Int32? agentDelayAfterOutlookStartSeconds = default,
            global::System.Int32? agentOutlookDelayAfterRaldevanStartSeconds = default,
            global::System.Double? agentEntryMinimumDuration = default,
            global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.State.AgentWebsiteEntryData>? agentExcludedWebsiteEntries = null,
            global::System.Double? agentIdleTime = default,
            global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.State.AgentApplicationEntryData>? agentWindowsApplicationEntries = null,
            global::System.Double? agentSqlDbFlushTime = default,
            global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.State.AgentWebsiteEntryData>? agentWebsiteEntries = null,
            global::System.String? customerId = null,
            global::System.Boolean? enableCapture = default,
            global::Raldevan.Shared.Configuration.State.LogLevel? logLevel = default,
            global::System.Int32? minimumActivityDurationSeconds = default,
            global::System.Int32? openTimeDurationSeconds = default,
            global::System.String? timezone = null,
            global::System.String? userId = null)
        {
            // A null __typename throws ArgumentNullException before any assignment. The sixteen
            // optional arguments are stored as passed, including null.
            this.__typename = __typename ?? throw new global::System.ArgumentNullException(nameof(__typename));
            AgentAccessibilityCheckDurationInMinutes = agentAccessibilityCheckDurationInMinutes;
            AgentDelayAfterOutlookStartSeconds = agentDelayAfterOutlookStartSeconds;
            AgentOutlookDelayAfterRaldevanStartSeconds = agentOutlookDelayAfterRaldevanStartSeconds;
            AgentEntryMinimumDuration = agentEntryMinimumDuration;
            // All three entry lists are kept by reference rather than copied. Changing a backing
            // collection after construction changes what this instance reports.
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

        public global::System.String __typename { get; }

        /// <summary>
        /// Duration values mix types. This value and the other Double values allow fractions, while
        /// every value whose name ends in Seconds is an Int32. Converting a Double to one of those
        /// needs an explicit cast.
        /// </summary>
        public global::System.Double? AgentAccessibilityCheckDurationInMinutes { get; }

        public global::System.Int32? AgentDelayAfterOutlookStartSeconds { get; }

        public global::System.Int32? AgentOutlookDelayAfterRaldevanStartSeconds { get; }

        public global::System.Double? AgentEntryMinimumDuration { get; }

        /// <summary>
        /// This list has the same element type as AgentWebsiteEntries, but the two are kept apart.
        /// This type does nothing to reconcile an entry that appears in both.
        /// </summary>
        public global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.State.AgentWebsiteEntryData>? AgentExcludedWebsiteEntries { get; }

        public global::System.Double? AgentIdleTime { get; }

        public global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.State.AgentApplicationEntryData>? AgentWindowsApplicationEntries { get; }

        public global::System.Double? AgentSqlDbFlushTime { get; }

        public global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.State.AgentWebsiteEntryData>? AgentWebsiteEntries { get; }

        public global::System.String? CustomerId { get; }

        /// <summary>
        /// A three-state value: null means not supplied, which is not the same as false.
        /// </summary>
        public global::System.Boolean? EnableCapture { get; }

        /// <summary>
        /// A nullable enum, so an absent level is null rather than the enum's default member.
        /// </summary>
        public global::Raldevan.Shared.Configuration.State.LogLevel? LogLevel { get; }

        public global::System.Int32? MinimumActivityDurationSeconds { get; }

        public global::System.Int32? OpenTimeDurationSeconds { get; }

        public global::System.String? Timezone { get; }

        public global::System.String? UserId { get; }
    }
}
