// Stand-in for the LaunchDarkly relay the program's flags come from, which can't be had here: it
// answers the LaunchDarkly.Sdk stand-in's request for a context's flag values from flags.json.
using Newtonsoft.Json.Linq;

namespace StandInServices
{
    /// <summary>
    /// POST launchdarkly/evaluate with {"user": id, "customer": key} and the environment key as
    /// Authorization: the customer's flag values with the user's over them; 401 for another key.
    /// </summary>
    internal sealed class LaunchDarklyRelay(DataFiles data)
    {
        public const string Base = "launchdarkly";

        public Answer Evaluate(string body, string? environmentKey)
        {
            var flags = data.Flags;
            if (environmentKey == null || environmentKey != (string?)flags["environmentKey"])
            {
                return Answer.Json(new JObject { ["error"] = "unknown environment key" }, 401);
            }

            var context = DataFiles.Parse(body);
            var values = new JObject();
            foreach (var (kind, byKey) in new[] { ("customer", "customers"), ("user", "users") })
            {
                var key = (string?)context[kind];
                foreach (var flag in (flags[byKey]?[key ?? ""] as JObject)?.Properties() ?? [])
                {
                    values[flag.Name] = flag.Value;
                }
            }

            return Answer.Json(values);
        }
    }
}
