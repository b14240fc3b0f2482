/*
 * Root object for JSON holding the environment set under "environments".
 */
using System.Text.Json.Serialization;

namespace Raldevan.Assistant.Environment;

public class AppEnvironments
{
    [JsonPropertyName("environments")] public Environments Environments;
}
