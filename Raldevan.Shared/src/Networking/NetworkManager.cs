using Raldevan.Base.Interfaces;
using Raldevan.Interfaces.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Net;
using System.Net.Http;

namespace Raldevan.Shared.Networking
{
    public class NetworkManager : INetworkManager
    {
        private const Formatting SerializerFormatting = Formatting.None;

        private readonly JsonSerializerSettings _serializerSettings;
        private readonly INetworkPolicy _defaultPolicy;
        private readonly ILogger _logger;

        public NetworkManager(ILogger logger, INetworkPolicy networkPolicy)
        {
            _logger = logger;
            _defaultPolicy = networkPolicy;

            // Null properties are omitted, and enums are written as their names rather than as
            // numbers.
            _serializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                Converters = { new StringEnumConverter() }
            };
        }

        public async Task<INetworkResult> PostTrackedActivitiesAsync(Uri uri, string accessToken, string serializedBody)
        {
            try
            {
                // An empty body or token returns NoContent without sending anything. Because
                // SerializeObject returns an empty string on null or failure, an unserializable
                // batch is also dropped here silently.
                if (string.IsNullOrEmpty(serializedBody) || string.IsNullOrEmpty(accessToken))
                {
                    return NetworkResult.CreateNoContentNetworkResult();
                }
                return await ExecuteAsync(HttpMethod.Post, uri, serializedBody, accessToken);
            }
            catch (Exception ex)
            {
                _logger.Fatal($"{nameof(NetworkManager)} - ", ex);
            }
            return NetworkResult.CreateNoContentNetworkResult();
        }

        public async Task<INetworkResult> AssistantPingsAsync(Uri uri, string accessToken, string serializedBody)
        {
            try
            {
                return await ExecuteAsync(new HttpMethod("PATCH"), uri, serializedBody, accessToken ?? string.Empty);
            }
            catch (Exception ex)
            {
                _logger.Fatal($"{nameof(NetworkManager)} - ", ex);
            }
            return NetworkResult.CreateNoContentNetworkResult();
        }

        public async Task<INetworkResult> GetS3UploadUrlAsync(Uri uri, string accessToken)
        {
            try
            {
                return await GetAsync(uri, accessToken ?? string.Empty);
            }
            catch (Exception ex)
            {
                _logger.Error($"{nameof(NetworkManager)} - ", ex);
            }
            return NetworkResult.CreateNoContentNetworkResult();
        }

        public async Task<INetworkResult> GetAsync(Uri uri, string accessToken)
        {
            try
            {
                return await ExecuteAsync(HttpMethod.Get, uri, string.Empty, accessToken ?? string.Empty);
            }
            catch (Exception ex)
            {
                _logger.Fatal($"{nameof(NetworkManager)} - ", ex);
            }
            return NetworkResult.CreateNoContentNetworkResult();
        }

        public async Task<INetworkResult> PostAsync(Uri uri, string accessToken, string serializedBody)
        {
            try
            {
                return await ExecuteAsync(HttpMethod.Post, uri, serializedBody, accessToken ?? string.Empty);
            }
            catch (Exception ex)
            {
                _logger.Fatal($"{nameof(NetworkManager)} - ", ex);
            }
            // Unlike the other wrappers, a failed POST reports a server error, not NoContent.
            return NetworkResult.CreateInternalServerErrorNetworkResult($"PutAsync: {uri.AbsoluteUri}");
        }

        /// <summary>
        /// The range is inclusive: 204 succeeds, 300 does not.
        /// </summary>
        public bool IsSuccessStatusCode(HttpStatusCode statusCode) => statusCode >= HttpStatusCode.OK && statusCode <= (HttpStatusCode)299;

        public bool IsAuthErrorStatusCode(HttpStatusCode statusCode) => statusCode == HttpStatusCode.Unauthorized;

        public async Task<INetworkResult> UploadFileToS3(string s3BitmapUrl, string bitmapPath)
        {
            // A missing URL, path or file counts as success, so callers never retry an upload that
            // has nothing to send.
            if (string.IsNullOrEmpty(s3BitmapUrl) || string.IsNullOrEmpty(bitmapPath) || !File.Exists(bitmapPath))
            {
                return await Task.FromResult(NetworkResult.CreateOkNetworkResult("Nothing to upload to s3"));
            }

            HttpResponseMessage response;
            try
            {
                // The stream must stay open until PutAsync completes. The `using` disposes it only
                // after the response is read.
                using FileStream fileStream = File.OpenRead(bitmapPath);
                // A plain HttpClient is used instead of the policy, so there is no access token
                // and no retry. The pre-signed URL carries its own authorization.
                using var httpClient = new HttpClient();
                response = await httpClient.PutAsync(new Uri(s3BitmapUrl), new StreamContent(fileStream));
                if (IsSuccessStatusCode(response.StatusCode))
                {
                    _logger.LogDebugInfo("Uploaded image to s3", null);
                    _logger.Debug("Uploaded image to s3");
                    return NetworkResult.CreateOkNetworkResult("Uploaded image to s3");
                }
                _logger.Error("Failed to upload image to s3");
                return NetworkResult.CreateInternalServerErrorNetworkResult("Failed to upload image to s3");
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to upload image to s3", ex);
                return await Task.FromResult(NetworkResult.CreateInternalServerErrorNetworkResult("Failed to upload image to s3"));
            }
        }

        private async Task<INetworkResult> ExecuteAsync(HttpMethod method, Uri uri, string serializedRequestBody, string accessToken)
        {
            try
            {
                // Only the policy's own exceptions reach these handlers. HttpRequestException is
                // caught first and treated as offline, so callers get a no-internet result instead
                // of an error.
                return await _defaultPolicy.SendAsync(method, uri, serializedRequestBody, accessToken);
            }
            catch (HttpRequestException)
            {
                _logger.Debug($"NetworkManager - SendAsync Error - OFFLINE");
                return NetworkResult.CreateNoInternetNetworkResult();
            }
            catch (Exception ex)
            {
                var exceptionType = ex.GetType().Name;
                // TaskCanceledException derives from OperationCanceledException, and HttpClient
                // timeouts surface as TaskCanceledException. Any cancellation, including a
                // caller's, is tagged as a timeout here.
                var timeoutNote = ex is TaskCanceledException or OperationCanceledException ? " (Timeout)" : string.Empty;
                _logger.Error($"NetworkManager - SendAsync Error using {method.Method}{timeoutNote} - URI: {uri} - Exception: {exceptionType}", ex);
                return NetworkResult.CreateInternalServerErrorNetworkResult(ex.Message);
            }
        }

        public string SerializeObject(object body)
        {
            if (body is null) return string.Empty;
            try
            {
                return JsonConvert.SerializeObject(body, SerializerFormatting, _serializerSettings);
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to serialize request body", ex);
                return string.Empty;
            }
        }
    }
}
