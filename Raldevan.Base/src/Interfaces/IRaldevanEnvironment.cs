namespace Raldevan.Base.Interfaces;

/// <summary>
/// One deployment environment (prd or dev) with the endpoints and token keys the services read.
/// </summary>
public interface IRaldevanEnvironment
{
    string Name { get; set; }
    string Code { get; set; }
    string ConfigServiceEndpoint { get; set; }
    string ConfigServiceRestApiEndPoint { get; set; }
    string TimeServiceUrl { get; set; }
    string AssistantServiceBaseUrl { get; set; }
    string ExchangeServiceBaseUrl { get; set; }
    string DefaultWebAppAddress { get; set; }
    string Auth0Authority { get; set; }
    string Auth0ClientId { get; set; }
    string AccessTokenKey { get; set; }
    string RefreshTokenKey { get; set; }
    string IdTokenKey { get; set; }
    string RaldevanUserNameTokenKey { get; set; }
    string OpenTelemetryTraceEndpoint { get; set; }
    string LaunchDarklyRelay { get; set; }
    bool IsDev { get; }
}
