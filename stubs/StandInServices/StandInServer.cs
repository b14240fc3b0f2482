// Stand-in for the services the program signs in against and talks to, which can't be had here:
// the OpenID Connect sign-in authority, the configuration service (GraphQL), the assistant service,
// the log collector and the LaunchDarkly relay. One HttpListener on http://127.0.0.1:{port}/ serves
// them all; the answers come from the data files (read again on each request) and from the request.
using System.Collections.Specialized;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServices
{
    /// <summary>
    /// The stand-in services, for use in-process (tests) or from Program. Start begins serving,
    /// Stop or Dispose ends it for good.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly HttpListener _listener = new();
        private readonly SignInAuthority _authority;
        private readonly ConfigurationService _configuration;
        private readonly AssistantService _assistant;
        private readonly LaunchDarklyRelay _relay;
        private Task? _loop;
        private int _stopped;

        /// <param name="port">The loopback port to listen on.</param>
        /// <param name="dataFolder">The folder holding users.json and config.json.</param>
        /// <param name="accessTokenLifetimeSeconds">How long issued tokens stay valid.</param>
        public StandInServer(int port, string dataFolder, int accessTokenLifetimeSeconds = 3600)
        {
            BaseUri = new Uri($"http://127.0.0.1:{port}/");
            DataFolder = Path.GetFullPath(dataFolder);
            var data = new DataFiles(DataFolder);
            _authority = new SignInAuthority(BaseUri, data, TimeSpan.FromSeconds(accessTokenLifetimeSeconds));
            _configuration = new ConfigurationService(data, _authority);
            _assistant = new AssistantService(DataFolder, _authority);
            _relay = new LaunchDarklyRelay(data);
            _listener.Prefixes.Add(BaseUri.AbsoluteUri);
        }

        /// <summary>
        /// The sign-in authority (the environment's Auth0Authority) and the base of every path.
        /// </summary>
        public Uri BaseUri { get; }

        public string DataFolder { get; }

        /// <summary>
        /// The environment's ConfigServiceEndpoint.
        /// </summary>
        public Uri ConfigServiceEndpoint => new(BaseUri, "graphql");

        /// <summary>
        /// The environment's AssistantServiceBaseUrl (pings and activities below it).
        /// </summary>
        public Uri AssistantServiceBaseUrl => new(BaseUri, AssistantService.AssistantBase);

        /// <summary>
        /// The environment's ExchangeServiceBaseUrl (activities below it).
        /// </summary>
        public Uri ExchangeServiceBaseUrl => new(BaseUri, AssistantService.ExchangeBase);

        /// <summary>
        /// The environment's LaunchDarklyRelay.
        /// </summary>
        public Uri LaunchDarklyRelay => new(BaseUri, StandInServices.LaunchDarklyRelay.Base);

        /// <summary>
        /// The configuration's agentLoggingEndpoint (the collector takes {endpoint}/v1/logs).
        /// </summary>
        public Uri LogCollectorEndpoint => new(BaseUri, AssistantService.LogsBase);

        /// <summary>
        /// Pings, activities and log requests received so far, oldest first.
        /// </summary>
        public IReadOnlyList<ReceivedCall> Received => _assistant.Received;

        /// <summary>
        /// Called with one line for each request answered.
        /// </summary>
        public Action<string>? Log { get; set; }

        public void Start()
        {
            _listener.Start();
            _loop = Task.Run(ListenAsync);
        }

        public void Stop()
        {
            if (Interlocked.Exchange(ref _stopped, 1) == 1)
            {
                return;
            }

            if (_listener.IsListening)
            {
                _listener.Stop();
            }

            _listener.Close();
            _loop?.Wait(TimeSpan.FromSeconds(5));
        }

        public void Dispose() => Stop();

        private async Task ListenAsync()
        {
            while (Volatile.Read(ref _stopped) == 0)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (Volatile.Read(ref _stopped) == 1)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }

                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            Answer answer;
            try
            {
                // The log collector's protobuf body is kept byte for byte, one character per byte.
                var encoding = request.ContentType == "application/x-protobuf" ? Encoding.GetEncoding("ISO-8859-1") : request.ContentEncoding ?? Encoding.UTF8;
                using var reader = new StreamReader(request.InputStream, encoding, false);
                answer = Route(request, reader.ReadToEnd());
            }
            catch (Exception e)
            {
                answer = Answer.Json(new JObject { ["error"] = "server_error", ["error_description"] = e.Message }, 500);
            }

            try
            {
                response.StatusCode = answer.Status;
                foreach (var header in answer.Headers)
                {
                    if (header.Key == "Location")
                    {
                        response.RedirectLocation = header.Value;
                    }
                    else
                    {
                        response.AddHeader(header.Key, header.Value);
                    }
                }

                var bytes = Encoding.UTF8.GetBytes(answer.Body);
                response.ContentType = answer.ContentType;
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                Log?.Invoke($"{request.HttpMethod} {request.Url.AbsolutePath} -> {answer.Status}");
            }
            catch (Exception)
            {
                // The caller went away; nothing to answer.
            }
            finally
            {
                response.Close();
            }
        }

        private Answer Route(HttpListenerRequest request, string body)
        {
            var bearer = Bearer(request);
            var path = request.Url.AbsolutePath;
            return (request.HttpMethod.ToUpperInvariant(), path) switch
            {
                ("GET", "/" + SignInAuthority.DiscoveryPath) => _authority.Discovery(),
                ("GET", "/" + SignInAuthority.JwksPath) => _authority.Jwks(),
                ("GET", "/" + SignInAuthority.AuthorizePath) => _authority.Authorize(request.QueryString),
                ("POST", "/" + SignInAuthority.TokenPath) => _authority.Token(ParseForm(body)),
                ("GET", "/" + SignInAuthority.UserInfoPath) => _authority.UserInfo(bearer),
                ("GET", "/" + SignInAuthority.LogoutPath) => _authority.Logout(request.QueryString),
                ("POST", "/graphql") => _configuration.Answer(body, bearer),
                ("POST", "/" + StandInServices.LaunchDarklyRelay.Base + "/evaluate") => _relay.Evaluate(body, request.Headers["Authorization"]),
                ("PATCH", "/" + AssistantService.AssistantBase + "/pings") or
                ("POST", "/" + AssistantService.AssistantBase + "/activities") or
                ("POST", "/" + AssistantService.ExchangeBase + "/activities") or
                ("POST", "/" + AssistantService.LogsBase + "/v1/logs") => _assistant.Record(request.HttpMethod, path, body, bearer),
                _ => Answer.Json(new JObject { ["error"] = "not_found" }, 404)
            };
        }

        private static string? Bearer(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"];
            return header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                ? header.Substring("Bearer ".Length).Trim()
                : null;
        }

        /// <summary>
        /// An application/x-www-form-urlencoded body as name/value pairs.
        /// </summary>
        private static NameValueCollection ParseForm(string body)
        {
            var form = new NameValueCollection();
            foreach (var pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                form[Decode(parts[0])] = parts.Length > 1 ? Decode(parts[1]) : "";
            }

            return form;

            static string Decode(string value) => Uri.UnescapeDataString(value.Replace('+', ' '));
        }
    }

    /// <summary>
    /// One answer: status, body and extra headers.
    /// </summary>
    internal sealed class Answer
    {
        public int Status { get; private set; } = 200;
        public string ContentType { get; private set; } = "application/json";
        public string Body { get; private set; } = "";
        public Dictionary<string, string> Headers { get; } = new();

        public static Answer Json(JToken value, int status = 200) =>
            new() { Status = status, Body = value.ToString(Formatting.None) };

        public static Answer Redirect(string location)
        {
            var answer = new Answer { Status = 302, ContentType = "text/plain" };
            answer.Headers["Location"] = location;
            return answer;
        }
    }

    /// <summary>
    /// The data files, read again on each use so that an edit shows in the next answer.
    /// </summary>
    internal sealed class DataFiles(string folder)
    {
        /// <summary>
        /// users.json: the audience, the claim names of user and customer id, the clients, the
        /// default user and the users (each an object of its claims).
        /// </summary>
        public JObject Users => Read("users.json");

        /// <summary>
        /// config.json: global, customers by customer id, users by user id.
        /// </summary>
        public JObject Config => Read("config.json");

        /// <summary>
        /// flags.json: the environment key, flag values by LaunchDarkly customer key and by user id.
        /// </summary>
        public JObject Flags => Read("flags.json");

        /// <summary>
        /// JSON as written: strings that look like dates stay strings.
        /// </summary>
        public static JToken ParseToken(string json)
        {
            using var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
            return JToken.Load(reader);
        }

        public static JObject Parse(string json) =>
            ParseToken(json) as JObject ?? throw new JsonReaderException("A JSON object was expected.");

        /// <summary>
        /// Opened so that an edit of the file while it is read isn't refused.
        /// </summary>
        private JObject Read(string name)
        {
            using var file = new FileStream(Path.Combine(folder, name), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            using var reader = new StreamReader(file);
            return Parse(reader.ReadToEnd());
        }
    }
}
