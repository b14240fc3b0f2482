/*
 * Holds a configuration snapshot as an immutable record. It has a required __typename and four
 * optional values: a refresh interval and three logging strings, each null when it was not
 * supplied.
 */
namespace Raldevan.Shared.Configuration.State
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("StrawberryShake", "15.1.12.0")]
    public class GlobalConfigData
    {
        public GlobalConfigData(
            global::System.String __typename,
            global::System.Double? agentConfigurationRefreshInterval = default,
            global::System.String? agentLoggingEndpoint = null,
            global::System.String? agentLoggingSecureEndpoint = null,
            global::System.String? agentLoggingToken = null)
        {
            // A null __typename throws ArgumentNullException. Every other argument may be null and
            // is stored as passed.
            this.__typename = __typename ?? throw new global::System.ArgumentNullException(nameof(__typename));
            AgentConfigurationRefreshInterval = agentConfigurationRefreshInterval;
            AgentLoggingEndpoint = agentLoggingEndpoint;
            AgentLoggingSecureEndpoint = agentLoggingSecureEndpoint;
            AgentLoggingToken = agentLoggingToken;
        }

        public global::System.String __typename { get; }

        /// <summary>
        /// The interval is a Double rather than an integer count, so fractional values can be
        /// represented. This type does not fix its unit.
        /// </summary>
        public global::System.Double? AgentConfigurationRefreshInterval { get; }

        public global::System.String? AgentLoggingEndpoint { get; }

        public global::System.String? AgentLoggingSecureEndpoint { get; }

        public global::System.String? AgentLoggingToken { get; }
    }
}
