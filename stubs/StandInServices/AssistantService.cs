// Stand-in for the assistant service, the exchange service and the log collector, which can't be
// had here: takes pings, activities and log requests, records each (in memory and as a line of
// received.log in the data folder) and answers 200 {}.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServices
{
    /// <summary>
    /// PATCH assistant/pings, POST assistant/activities, POST exchange/activities and POST
    /// otel/v1/logs (OTLP over HTTP; its protobuf body is recorded as received).
    /// </summary>
    internal sealed class AssistantService(string dataFolder, SignInAuthority authority)
    {
        public const string AssistantBase = "assistant";
        public const string ExchangeBase = "exchange";
        public const string LogsBase = "otel";
        public const string LogFile = "received.log";

        private readonly List<ReceivedCall> _received = [];

        public IReadOnlyList<ReceivedCall> Received
        {
            get
            {
                lock (_received)
                {
                    return _received.ToArray();
                }
            }
        }

        public Answer Record(string method, string path, string body, string? bearer)
        {
            var call = new ReceivedCall(DateTime.UtcNow, method, path, authority.Validate(bearer)?.Subject, body);
            JToken bodyJson;
            try
            {
                bodyJson = DataFiles.ParseToken(body);
            }
            catch (JsonException)
            {
                bodyJson = body;
            }

            var line = new JObject
            {
                ["time"] = call.Time.ToString("o"),
                ["method"] = call.Method,
                ["path"] = call.Path,
                ["user"] = call.User,
                ["body"] = bodyJson
            }.ToString(Formatting.None);

            lock (_received)
            {
                _received.Add(call);
                File.AppendAllText(Path.Combine(dataFolder, LogFile), line + Environment.NewLine);
            }

            return Answer.Json(new JObject());
        }
    }

    /// <summary>
    /// One ping, activity or log request as received: when, how, where, from which signed-in user (null
    /// without a valid access token) and its body.
    /// </summary>
    public sealed record ReceivedCall(DateTime Time, string Method, string Path, string? User, string Body);
}
