/*
 * Holds two environment configurations, read from the JSON keys "prd" and "dev".
 */
using System.Text.Json.Serialization;

namespace Raldevan.Assistant.Environment;

public class Environments
{
    [JsonPropertyName("prd")] public RaldevanEnvironment Prd;
    [JsonPropertyName("dev")] public RaldevanEnvironment Dev;
}
