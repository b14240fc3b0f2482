// Stand-in for LaunchDarkly's client SDK (not served by the package registry): fetches the flag
// values of one context (a key per kind) from a relay over HTTP, with the environment key, and
// hands them back as LdValues. Only what the program's LaunchDarklyProvider calls; the exchange is
// this stand-in's own: POST {relay}/evaluate with the context's keys as a JSON object and the
// environment key as Authorization, answered by a JSON object of flag values.
using System.Net.Http;
using System.Text;
using LaunchDarkly.Sdk.Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LaunchDarkly.Sdk
{
    /// <summary>
    /// Whom flags are evaluated for: a key for each kind, such as "user" and "customer".
    /// </summary>
    public sealed class Context
    {
        private readonly JObject _keys;

        private Context(JObject keys) => _keys = keys;

        public static Context New(string kind, string key) => new(new JObject { [kind] = key });

        public static Context NewMulti(params Context[] contexts)
        {
            var keys = new JObject();
            foreach (var context in contexts)
            {
                keys.Merge(context._keys);
            }

            return new Context(keys);
        }

        internal string ToJsonString() => _keys.ToString(Formatting.None);
    }
}

namespace LaunchDarkly.Sdk.Client
{
    /// <summary>
    /// The flag values of one context, fetched once.
    /// </summary>
    public sealed class LdClient
    {
        private readonly IDictionary<string, LdValue> _flags;

        private LdClient(IDictionary<string, LdValue> flags) => _flags = flags;

        /// <summary>
        /// Throws when the relay refuses the environment key or can't be reached within maxWaitTime.
        /// </summary>
        public static async Task<LdClient> InitAsync(string environmentKey, Uri relayUri, Context context, TimeSpan maxWaitTime)
        {
            using var http = new HttpClient { Timeout = maxWaitTime };
            using var request = new HttpRequestMessage(HttpMethod.Post, relayUri.AddPath("evaluate"))
            {
                Content = new StringContent(context.ToJsonString(), Encoding.UTF8, "application/json")
            };
            request.Headers.TryAddWithoutValidation("Authorization", environmentKey);
            using var response = await http.SendAsync(request).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var values = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            return new LdClient(values.Properties().ToDictionary(flag => flag.Name, flag => LdValue.Parse(flag.Value.ToString(Formatting.None))));
        }

        public IDictionary<string, LdValue> AllFlags() => _flags;
    }
}
