/*
 * Carries one deployment's settings: its name and code, service endpoints and base URLs, sign-in
 * authority and client id, token key strings, a trace endpoint and a feature-flag relay. Each
 * property's JSON name is given for System.Text.Json, and the class also carries a Newtonsoft
 * title. Only IsDev is computed; it reads Code and nothing else.
 */
using System.Text.Json.Serialization;
using Raldevan.Base.Interfaces;
using Newtonsoft.Json;

namespace Raldevan.Assistant.Environment;

/// <summary>
/// The title attribute comes from Newtonsoft, while the property names use System.Text.Json
/// attributes, so both libraries can handle this type.
/// </summary>
[JsonObject(Title = "RaldevanEnvironment")]
public class RaldevanEnvironment : IRaldevanEnvironment
{
    [JsonPropertyName("Name")] public string Name { get; set; }

    /// <summary>
    /// Code defaults to "prd", so IsDev is false unless a loaded or assigned value says otherwise.
    /// </summary>
    [JsonPropertyName("Code")] public string Code { get; set; } = "prd";

    [JsonPropertyName("ConfigServiceEndpoint")]
    public string ConfigServiceEndpoint { get; set; }

    [JsonPropertyName("ConfigServiceRestApiEndPoint")]
    public string ConfigServiceRestApiEndPoint { get; set; }

    [JsonPropertyName("TimeServiceUrl")] public string TimeServiceUrl { get; set; }

    [JsonPropertyName("AssistantServiceBaseUrl")]
    public string AssistantServiceBaseUrl { get; set; }

    [JsonPropertyName("ExchangeServiceBaseUrl")]
    public string ExchangeServiceBaseUrl { get; set; }

    [JsonPropertyName("DefaultWebAppAddress")]
    public string DefaultWebAppAddress { get; set; }

    [JsonPropertyName("Auth0Authority")] public string Auth0Authority { get; set; }
    [JsonPropertyName("Auth0ClientId")] public string Auth0ClientId { get; set; }

    [JsonPropertyName("AccessTokenKey")] public string AccessTokenKey { get; set; }
    [JsonPropertyName("RefreshTokenKey")] public string RefreshTokenKey { get; set; }
    [JsonPropertyName("IdTokenKey")] public string IdTokenKey { get; set; }
    [JsonPropertyName("RaldevanUserNameTokenKey")] public string RaldevanUserNameTokenKey { get; set; }

    [JsonPropertyName("OpenTelemetryTraceEndpoint")]
    public string OpenTelemetryTraceEndpoint { get; set; }

    [JsonPropertyName("LaunchDarklyRelay")] public string LaunchDarklyRelay { get; set; }

    /// <summary>
    /// The comparison ignores case, so "DEV" or "Dev" gives true and "prd" gives false; if Code has
    /// been set to null, reading this throws.
    /// </summary>
    public bool IsDev => Code.ToLowerInvariant() == "dev";
}
