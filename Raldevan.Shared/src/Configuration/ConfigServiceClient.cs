using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using StrawberryShake;

namespace Raldevan.Shared.Configuration
{
    /// <summary>
    /// The configuration service's GraphQL client: posts each query to the environment's
    /// ConfigServiceEndpoint (read at request time) with the user's access token as a bearer, and
    /// maps the answer onto the generated result classes.
    /// </summary>
    public class ConfigServiceClient : IConfigServiceClient
    {
        public ConfigServiceClient(IStatusManager statusManager, ITokenVault tokenVault, HttpClient? httpClient = null)
        {
            var connection = new ConfigServiceConnection(statusManager, tokenVault, httpClient ?? new HttpClient());
            GetGlobalConfig = new GetGlobalConfigQuery(connection);
            GetCustomerSelfConfig = new GetCustomerSelfConfigQuery(connection);
            GetUserSelfConfig = new GetUserSelfConfigQuery(connection);
        }

        public IGetGlobalConfigQuery GetGlobalConfig { get; }

        public IGetCustomerSelfConfigQuery GetCustomerSelfConfig { get; }

        public IGetUserSelfConfigQuery GetUserSelfConfig { get; }
    }

    /// <summary>
    /// The data of each query's answer: its one field.
    /// </summary>
    public sealed record GetGlobalConfigResult(IGetGlobalConfig_GetGlobalConfig GetGlobalConfig) : IGetGlobalConfigResult;

    public sealed record GetCustomerSelfConfigResult(IGetCustomerSelfConfig_GetCustomerSelfConfig GetCustomerSelfConfig) : IGetCustomerSelfConfigResult;

    public sealed record GetUserSelfConfigResult(IGetUserSelfConfig_GetUserSelfConfig GetUserSelfConfig) : IGetUserSelfConfigResult;

    /// <summary>
    /// A user's excluded website: the one result type the generated classes lack.
    /// </summary>
    public sealed record GetUserSelfConfig_GetUserSelfConfig_AgentExcludedWebsiteEntries_AgentWebsiteEntry(string ApplicationName, string DisplayName)
        : IGetUserSelfConfig_GetUserSelfConfig_AgentExcludedWebsiteEntries;

    internal sealed class GetGlobalConfigQuery(ConfigServiceConnection connection)
        : ConfigServiceQuery<IGetGlobalConfigResult, GetGlobalConfigResult>("GetGlobalConfig", Document, connection), IGetGlobalConfigQuery
    {
        private const string Document = @"query GetGlobalConfig {
  getGlobalConfig {
    agentConfigurationRefreshInterval
    agentLoggingEndpoint
    agentLoggingSecureEndpoint
    agentLoggingToken
  }
}";

        public IGetGlobalConfigQuery With(Action<OperationRequest> configure) => new GetGlobalConfigQuery(Connection.With(configure));

        public IGetGlobalConfigQuery WithRequestUri(Uri requestUri) => new GetGlobalConfigQuery(Connection.WithRequestUri(requestUri));

        public IGetGlobalConfigQuery WithHttpClient(HttpClient httpClient) => new GetGlobalConfigQuery(Connection.WithHttpClient(httpClient));
    }

    internal sealed class GetCustomerSelfConfigQuery(ConfigServiceConnection connection)
        : ConfigServiceQuery<IGetCustomerSelfConfigResult, GetCustomerSelfConfigResult>("GetCustomerSelfConfig", Document, connection), IGetCustomerSelfConfigQuery
    {
        private const string Document = @"query GetCustomerSelfConfig {
  getCustomerSelfConfig {
    agentAccessibilityCheckDurationInMinutes
    agentMinimumWindowsClientVersionSupported
    agentMinimumWindowsClientVersionSupportedMessage
    agentDelayAfterOutlookStartSeconds
    agentOutlookDelayAfterRaldevanStartSeconds
    agentEntryMinimumDuration
    agentExcludedWebsiteEntries { applicationName displayName }
    agentIdleTime
    agentLaunchDarklyPollingIntervalDuration
    agentLoggingEndpoint
    agentLoggingSecureEndpoint
    agentLoggingToken
    agentWindowsApplicationEntries {" + EntrySelections.Application + @"}
    agentMetricsEndpoint
    agentSqlDbFlushTime
    agentTracingEndpoint
    agentWebsiteEntries {" + EntrySelections.Website + @"}
    code
    customerId
    feedbackUrl
    launchDarklyCustomerKey
    launchDarklyEnvironmentKey
    logLevel
    name
    supportUrl
    timeServiceUrl
  }
}";

        public IGetCustomerSelfConfigQuery With(Action<OperationRequest> configure) => new GetCustomerSelfConfigQuery(Connection.With(configure));

        public IGetCustomerSelfConfigQuery WithRequestUri(Uri requestUri) => new GetCustomerSelfConfigQuery(Connection.WithRequestUri(requestUri));

        public IGetCustomerSelfConfigQuery WithHttpClient(HttpClient httpClient) => new GetCustomerSelfConfigQuery(Connection.WithHttpClient(httpClient));
    }

    internal sealed class GetUserSelfConfigQuery(ConfigServiceConnection connection)
        : ConfigServiceQuery<IGetUserSelfConfigResult, GetUserSelfConfigResult>("GetUserSelfConfig", Document, connection), IGetUserSelfConfigQuery
    {
        private const string Document = @"query GetUserSelfConfig {
  getUserSelfConfig {
    agentAccessibilityCheckDurationInMinutes
    agentDelayAfterOutlookStartSeconds
    agentOutlookDelayAfterRaldevanStartSeconds
    agentEntryMinimumDuration
    agentExcludedWebsiteEntries { applicationName displayName }
    agentIdleTime
    agentWindowsApplicationEntries {" + EntrySelections.Application + @"}
    agentSqlDbFlushTime
    agentWebsiteEntries {" + EntrySelections.Website + @"}
    customerId
    enableCapture
    logLevel
    minimumActivityDurationSeconds
    openTimeDurationSeconds
    timezone
    userId
  }
}";

        public IGetUserSelfConfigQuery With(Action<OperationRequest> configure) => new GetUserSelfConfigQuery(Connection.With(configure));

        public IGetUserSelfConfigQuery WithRequestUri(Uri requestUri) => new GetUserSelfConfigQuery(Connection.WithRequestUri(requestUri));

        public IGetUserSelfConfigQuery WithHttpClient(HttpClient httpClient) => new GetUserSelfConfigQuery(Connection.WithHttpClient(httpClient));
    }

    /// <summary>
    /// The selections of tracked applications and websites, alike in customer and user queries.
    /// </summary>
    internal static class EntrySelections
    {
        private const string Taxonomy = " suggestedTaxonomy { domain source category technology mechanism }";
        private const string Signature = " { accessibilitySignature metadataField newActivity }";

        public const string Application = " process windowTitle titleBarPollingIntervalSeconds accessibilitySignatureMetadataEntries" + Signature +
            " ignoreTitles" + Taxonomy + " titleBarTemplate descriptionTemplate imageCapture ";

        public const string Website = " applicationName displayName metadataSignatures" + Signature +
            " ignoreTitles" + Taxonomy + " titleBarTemplate descriptionTemplate group imageCapture ";
    }

    /// <summary>
    /// One query: its operation name and document, executed over the connection. Watch has no
    /// cache behind it: it executes once and pushes that result.
    /// </summary>
    internal abstract class ConfigServiceQuery<TResult, TData>(string name, string document, ConfigServiceConnection connection)
        where TResult : class
        where TData : class, TResult
    {
        protected ConfigServiceConnection Connection { get; } = connection;

        public Task<IOperationResult<TResult>> ExecuteAsync(CancellationToken cancellationToken = default) =>
            Connection.ExecuteAsync<TResult>(new OperationRequest(name, document), typeof(TData), cancellationToken);

        public IObservable<IOperationResult<TResult>> Watch(ExecutionStrategy? strategy = default) =>
            new SingleResultObservable<IOperationResult<TResult>>(ExecuteAsync);
    }

    /// <summary>
    /// Where and how queries are sent: the status manager's environment (or a fixed request URI),
    /// the token vault's access token, the HTTP client and the request configurations.
    /// </summary>
    internal sealed class ConfigServiceConnection(IStatusManager statusManager, ITokenVault tokenVault, HttpClient httpClient,
        Uri? requestUri = null, IReadOnlyList<Action<OperationRequest>>? configure = null)
    {
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new GeneratedTypesContractResolver(),
            Converters = { new LogLevelConverter() },
            DateParseHandling = DateParseHandling.None
        });

        private readonly IReadOnlyList<Action<OperationRequest>> _configure = configure ?? Array.Empty<Action<OperationRequest>>();

        public ConfigServiceConnection With(Action<OperationRequest> configureRequest) =>
            new(statusManager, tokenVault, httpClient, requestUri, _configure.Append(configureRequest).ToArray());

        public ConfigServiceConnection WithRequestUri(Uri uri) => new(statusManager, tokenVault, httpClient, uri, _configure);

        public ConfigServiceConnection WithHttpClient(HttpClient client) => new(statusManager, tokenVault, client, requestUri, _configure);

        /// <summary>
        /// Transport failures and unreadable answers come back as errors of the result, as
        /// GraphQL errors do; an HTTP failure without GraphQL errors gives its reason phrase
        /// (so 401 reads "Unauthorized").
        /// </summary>
        public async Task<IOperationResult<TResult>> ExecuteAsync<TResult>(OperationRequest request, Type dataType, CancellationToken cancellationToken)
            where TResult : class
        {
            foreach (var configureRequest in _configure)
            {
                configureRequest(request);
            }

            var endpoint = requestUri?.AbsoluteUri ?? statusManager.RaldevanEnvironment?.ConfigServiceEndpoint;
            if (string.IsNullOrEmpty(endpoint))
            {
                return Failed<TResult>("No configuration service endpoint is set.");
            }

            var body = new JObject
            {
                ["query"] = request.Document,
                ["operationName"] = request.Name,
                ["variables"] = JObject.FromObject(request.Variables)
            };
            using var message = new HttpRequestMessage(HttpMethod.Post, endpoint)
            {
                Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json")
            };
            var accessToken = tokenVault.AccessToken;
            if (!string.IsNullOrEmpty(accessToken))
            {
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            }

            try
            {
                using var response = await httpClient.SendAsync(message, cancellationToken).ConfigureAwait(false);
                var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                JObject? answer = null;
                try
                {
                    using var reader = new JsonTextReader(new System.IO.StringReader(text)) { DateParseHandling = DateParseHandling.None };
                    answer = JToken.ReadFrom(reader) as JObject;
                }
                catch (JsonReaderException) when (!response.IsSuccessStatusCode)
                {
                }

                var errors = (answer?["errors"] as JArray)?
                    .Select(e => (IClientError)new ClientError((string?)e["message"] ?? e.ToString(Formatting.None)))
                    .ToList() ?? new List<IClientError>();
                if (!response.IsSuccessStatusCode && errors.Count == 0)
                {
                    errors.Add(new ClientError(response.ReasonPhrase ?? ((int)response.StatusCode).ToString()));
                }

                var data = answer?["data"] is JObject dataObject ? (TResult?)dataObject.ToObject(dataType, Serializer) : null;
                return new OperationResult<TResult>(data, errors);
            }
            catch (Exception e) when (e is HttpRequestException or JsonException ||
                                      e is TaskCanceledException && !cancellationToken.IsCancellationRequested)
            {
                return Failed<TResult>(e.Message);
            }
        }

        private static IOperationResult<TResult> Failed<TResult>(string message) where TResult : class =>
            new OperationResult<TResult>(null, new IClientError[] { new ClientError(message) });
    }

    /// <summary>
    /// Deserializes each result interface of this namespace as the one class here implementing it.
    /// </summary>
    internal sealed class GeneratedTypesContractResolver : DefaultContractResolver
    {
        private static readonly ConcurrentDictionary<Type, Type> Implementations = new();

        protected override JsonContract CreateContract(Type objectType) =>
            objectType.IsInterface && objectType.Namespace == typeof(GeneratedTypesContractResolver).Namespace
                ? CreateObjectContract(Implementations.GetOrAdd(objectType, Implementation))
                : base.CreateContract(objectType);

        private static Type Implementation(Type resultInterface)
        {
            var classes = resultInterface.Assembly.GetExportedTypes()
                .Where(t => t.IsClass && !t.IsAbstract && t.Namespace == resultInterface.Namespace && resultInterface.IsAssignableFrom(t))
                .ToList();
            return classes.Count == 1
                ? classes[0]
                : throw new JsonSerializationException($"Expected one class implementing {resultInterface.Name}, found {classes.Count}.");
        }
    }

    /// <summary>
    /// LogLevel as its GraphQL name ("DEBUG", "ERROR", "INFO", "WARN").
    /// </summary>
    internal sealed class LogLevelConverter : JsonConverter
    {
        private static readonly LogLevelSerializer LogLevels = new();

        public override bool CanConvert(Type objectType) => objectType == typeof(LogLevel) || objectType == typeof(LogLevel?);

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer) =>
            reader.TokenType == JsonToken.Null ? null : LogLevels.Parse((string)reader.Value!);

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer) =>
            writer.WriteValue(value == null ? null : LogLevels.Format(value));
    }

    /// <summary>
    /// Runs the operation once per subscriber and pushes its result, then completes.
    /// Disposing the subscription cancels the operation.
    /// </summary>
    internal sealed class SingleResultObservable<T>(Func<CancellationToken, Task<T>> execute) : IObservable<T>
    {
        public IDisposable Subscribe(IObserver<T> observer)
        {
            var subscription = new Subscription();
            _ = RunAsync(observer, subscription.Token);
            return subscription;
        }

        private async Task RunAsync(IObserver<T> observer, CancellationToken token)
        {
            try
            {
                var result = await execute(token).ConfigureAwait(false);
                if (!token.IsCancellationRequested)
                {
                    observer.OnNext(result);
                    observer.OnCompleted();
                }
            }
            catch (Exception e)
            {
                if (!token.IsCancellationRequested)
                {
                    observer.OnError(e);
                }
            }
        }

        private sealed class Subscription : IDisposable
        {
            private readonly CancellationTokenSource _cancellation = new();

            public CancellationToken Token => _cancellation.Token;

            public void Dispose() => _cancellation.Cancel();
        }
    }
}
