using Newtonsoft.Json;

namespace Raldevan.Shared.AssistantService
{
    /// <summary>
    /// The body of a ping to the assistant service: this machine's name and its clock in UTC.
    /// </summary>
    public class PingsPayload(string hostName)
    {
        [JsonProperty("host_name")]
        public string HostName { get; } = hostName;

        [JsonProperty("usersystem_timestamp")]
        public DateTime UserSystemTimeStamp { get; } = DateTime.UtcNow;
    }
}
