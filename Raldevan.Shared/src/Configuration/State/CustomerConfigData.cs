/*
 * Carries the per-customer settings as one immutable object: the constructor requires a non-null
 * type-name tag, assigns each optional argument to a matching get-only property, and exposes them
 * read-only. Website entries appear twice, as included and excluded lists of
 * AgentWebsiteEntryData, while application entries, the log level and three Uri values come from
 * their own types. Every setting other than the tag may be null, so each reader decides what an
 * absent value means.
 */
using System.CodeDom.Compiler;

namespace Raldevan.Shared.Configuration.State
{
    /// <summary>
    /// Customer-specific configuration
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public class CustomerConfigData 
    {
        /// <summary>
        /// All parameters after __typename default to null, so callers can use named arguments for
        /// just the settings they have. Adding a setting takes a new defaulted parameter, an
        /// assignment below and a property; leaving out the assignment would leave the property
        /// null with no error.
        /// </summary>
        public CustomerConfigData(
            string __typename
            , double? agentAccessibilityCheckDurationInMinutes = default
            , string? agentMinimumWindowsClientVersionSupported = default
            , string? agentMinimumWindowsClientVersionSupportedMessage = default
            , int? agentDelayAfterOutlookStartSeconds = default
            , int? agentOutlookDelayAfterRaldevanStartSeconds = default
            , double? agentEntryMinimumDuration = default
            , global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.State.AgentWebsiteEntryData>? agentExcludedWebsiteEntries = default
            , double? agentIdleTime = default
            , double? agentLaunchDarklyPollingIntervalDuration = default
            , string? agentLoggingEndpoint = default
            , string? agentLoggingSecureEndpoint = default
            , string? agentLoggingToken = default
            , global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.State.AgentApplicationEntryData>? agentWindowsApplicationEntries = default
            , string? agentMetricsEndpoint = default
            , double? agentSqlDbFlushTime = default
            , string? agentTracingEndpoint = default
            , global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.State.AgentWebsiteEntryData>? agentWebsiteEntries = default
            , string? code = default
            , string? customerId = default
            , global::System.Uri? feedbackUrl = default
            , string? launchDarklyCustomerKey = default
            , string? launchDarklyEnvironmentKey = default
            , global::Raldevan.Shared.Configuration.State.LogLevel? logLevel = default
            , string? name = default
            , global::System.Uri? supportUrl = default
            , global::System.Uri? timeServiceUrl = default
        )        
        {
            // The tag is the only required value; a null throws ArgumentNullException before any
            // assignment. No other argument is validated, so out-of-range numbers or malformed
            // strings pass through unchanged.
            if(__typename == null)
            {
                throw new global::System.ArgumentNullException(nameof(__typename));
            }
            
            this.__typename = __typename;
            this.AgentAccessibilityCheckDurationInMinutes = agentAccessibilityCheckDurationInMinutes;
            this.AgentMinimumWindowsClientVersionSupported = agentMinimumWindowsClientVersionSupported;
            this.AgentMinimumWindowsClientVersionSupportedMessage = agentMinimumWindowsClientVersionSupportedMessage;
            this.AgentDelayAfterOutlookStartSeconds = agentDelayAfterOutlookStartSeconds;
            this.AgentOutlookDelayAfterRaldevanStartSeconds = agentOutlookDelayAfterRaldevanStartSeconds;
            this.AgentEntryMinimumDuration = agentEntryMinimumDuration;
            this.AgentExcludedWebsiteEntries = agentExcludedWebsiteEntries;
            this.AgentIdleTime = agentIdleTime;
            this.AgentLaunchDarklyPollingIntervalDuration = agentLaunchDarklyPollingIntervalDuration;
            this.AgentLoggingEndpoint = agentLoggingEndpoint;
            this.AgentLoggingSecureEndpoint = agentLoggingSecureEndpoint;
            this.AgentLoggingToken = agentLoggingToken;
            this.AgentWindowsApplicationEntries = agentWindowsApplicationEntries;
            this.AgentMetricsEndpoint = agentMetricsEndpoint;
            this.AgentSqlDbFlushTime = agentSqlDbFlushTime;
            this.AgentTracingEndpoint = agentTracingEndpoint;
            this.AgentWebsiteEntries = agentWebsiteEntries;
            this.Code = code;
            this.CustomerId = customerId;
            this.FeedbackUrl = feedbackUrl;
            this.LaunchDarklyCustomerKey = launchDarklyCustomerKey;
            this.LaunchDarklyEnvironmentKey = launchDarklyEnvironmentKey;
            this.LogLevel = logLevel;
            this.Name = name;
            this.SupportUrl = supportUrl;
            this.TimeServiceUrl = timeServiceUrl;
        }

        public string __typename { get; }

        /// <summary>
        /// Numeric durations are nullable doubles and carry no unit in their type; any unit is
        /// implied only by the name, and null means not configured rather than zero.
        /// </summary>
        public double? AgentAccessibilityCheckDurationInMinutes { get; }

        public string? AgentMinimumWindowsClientVersionSupported { get; }

        public string? AgentMinimumWindowsClientVersionSupportedMessage { get; }

        /// <summary>
        /// When Outlook is launched after the raldevan agent launches
        /// </summary>
        public int? AgentDelayAfterOutlookStartSeconds { get; }

        /// <summary>
        /// Like the other delay, this is a nullable int, so it holds whole values only, and null is
        /// distinct from a delay of zero.
        /// </summary>
        public int? AgentOutlookDelayAfterRaldevanStartSeconds { get; }

        public double? AgentEntryMinimumDuration { get; }

        /// <summary>
        /// Uses the same entry type as AgentWebsiteEntries, so one AgentWebsiteEntryData shape
        /// describes both lists; only the list an entry sits in tells them apart.
        /// </summary>
        public global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.State.AgentWebsiteEntryData>? AgentExcludedWebsiteEntries { get; }

        public double? AgentIdleTime { get; }

        public double? AgentLaunchDarklyPollingIntervalDuration { get; }

        public string? AgentLoggingEndpoint { get; }

        public string? AgentLoggingSecureEndpoint { get; }

        /// <summary>
        /// Stored as given, like the endpoint strings around it; nothing here checks its format.
        /// </summary>
        public string? AgentLoggingToken { get; }

        public global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.State.AgentApplicationEntryData>? AgentWindowsApplicationEntries { get; }

        public string? AgentMetricsEndpoint { get; }

        public double? AgentSqlDbFlushTime { get; }

        public string? AgentTracingEndpoint { get; }

        public global::System.Collections.Generic.IReadOnlyList<global::Raldevan.Shared.Configuration.State.AgentWebsiteEntryData>? AgentWebsiteEntries { get; }

        public string? Code { get; }

        public string? CustomerId { get; }

        /// <summary>
        /// These addresses are Uri values rather than strings, so any parsing happens before
        /// construction; null means the address was not supplied.
        /// </summary>
        public global::System.Uri? FeedbackUrl { get; }

        public string? LaunchDarklyCustomerKey { get; }

        public string? LaunchDarklyEnvironmentKey { get; }

        /// <summary>
        /// A nullable enum; null is distinct from every LogLevel member, so readers must choose a
        /// fallback level.
        /// </summary>
        public global::Raldevan.Shared.Configuration.State.LogLevel? LogLevel { get; }

        public string? Name { get; }

        public global::System.Uri? SupportUrl { get; }

        /// <summary>
        /// Last of the Uri settings; like every property here it is set once in the constructor and
        /// has no setter.
        /// </summary>
        public global::System.Uri? TimeServiceUrl { get; }
    }
}
