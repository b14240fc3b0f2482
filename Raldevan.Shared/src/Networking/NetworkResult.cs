using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Raldevan.Base.Interfaces;

namespace Raldevan.Shared.Networking
{
    /// <summary>
    /// Represents a network response, encapsulating status code, result content, and error message.
    /// </summary>
    public class NetworkResult : INetworkResult
    {
        /// <summary>
        /// This text is reused as the Result of the no-content and internal-server-error results,
        /// not only for bad requests.
        /// </summary>
        private const string BadRequestErrorMessage = "Body required";
        private const string NoCurrentUser = "No current user";

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkResult"/> class.
        /// </summary>
        /// <param name="statusCode">The HTTP status code of the response.</param>
        /// <param name="result">The result content of the response.</param>
        /// <param name="errorMessage">The error message, if any.</param>
        public NetworkResult(HttpStatusCode statusCode, string result, string errorMessage)
        {
            StatusCode = statusCode;
            // Null inputs become empty strings, so the Result and ErrorMessage properties start
            // non-null.
            Result = result ?? "";
            ErrorMessage = errorMessage ?? "";
            // ResponseBody stays empty unless a response body is read later.
            ResponseBody = string.Empty;
        }

        /// <summary>
        /// Gets or sets the body content of the response.
        /// </summary>
        public string ResponseBody { get; set; }

        /// <summary>
        /// Gets or sets the HTTP status code of the network response.
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Gets or sets the result or output of the network request.
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// Gets or sets the error message providing details about failures.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets a formatted string to be used for logging this network result.
        /// </summary>
        public string GetLogMessage => $"StatusCode={StatusCode}, Result={Result}, ReasonPhrase={ErrorMessage}";

        /// <summary>
        /// Determines whether the status code indicates a successful response (2xx).
        /// </summary>
        /// <returns>
        /// True if successful; otherwise, false.
        /// </returns>
        public bool IsSuccessStatusCode()
            => 200 <= (int)StatusCode && (int)StatusCode <= 299;

        /// <summary>
        /// Creates an <see cref="INetworkResult"/> representing a failed response due to missing or invalid request body.
        /// </summary>
        /// <param name="errorMessage">Optional error message describing the failure.</param>
        /// <returns>An <see cref="INetworkResult"/> instance with a No Content status code.</returns>
        public static INetworkResult CreateNoContentNetworkResult(string errorMessage = null)
            => new NetworkResult(HttpStatusCode.NoContent, BadRequestErrorMessage, errorMessage ?? string.Empty);

        /// <summary>
        /// Creates an <see cref="INetworkResult"/> representing a successful response.
        /// </summary>
        /// <param name="message">Message accompanying the successful result.</param>
        /// <returns>An <see cref="INetworkResult"/> instance with OK status code.</returns>
        public static INetworkResult CreateOkNetworkResult(string message)
            => new NetworkResult(HttpStatusCode.OK, HttpStatusCode.OK.ToString(), message);

        /// <summary>
        /// Creates an <see cref="INetworkResult"/> representing a successful response for an ignored session.
        /// </summary>
        /// <returns>An <see cref="INetworkResult"/> instance with Continue status code.</returns>
        public static INetworkResult CreateIgnoredActivitySuccessNetworkResult()
            => new NetworkResult(HttpStatusCode.Continue, "Continue", "Ignored session");

        /// <summary>
        /// Creates an <see cref="INetworkResult"/> representing a failed response due to invalid access token.
        /// This occurs when the request is unauthorized or the access token is invalid.
        /// </summary>
        /// <returns>An <see cref="INetworkResult"/> instance with Unauthorized status code.</returns>
        public static INetworkResult CreateUnAuthorizedNetworkResult()
            => new NetworkResult(HttpStatusCode.Unauthorized, NoCurrentUser, string.Empty);

        /// <summary>
        /// Creates an <see cref="INetworkResult"/> representing a failed response due to no internet.
        /// </summary>
        /// <returns>An <see cref="INetworkResult"/> instance with ServiceUnavailable status code.</returns>
        public static INetworkResult CreateNoInternetNetworkResult()
            => new NetworkResult(HttpStatusCode.ServiceUnavailable, "No internet", string.Empty);

        /// <summary>
        /// Creates an <see cref="INetworkResult"/> representing a failed response due to internal server error.
        /// </summary>
        /// <returns>An <see cref="INetworkResult"/> instance with InternalServerError status code.</returns>
        public static INetworkResult CreateInternalServerErrorNetworkResult(string message)
            => new NetworkResult(HttpStatusCode.InternalServerError, BadRequestErrorMessage, message);


        /// <summary>
        /// Produces an INetworkResult by reading both status code and content.
        /// </summary>
        /// <param name="response">The networkresult response</param>
        /// <returns>An awaited task with network result</returns>
        public static async Task<INetworkResult> FromHttpMessageResponseAsync(HttpResponseMessage response)
        {
            // A null response turns into a 500 result with empty Result and ErrorMessage rather
            // than an exception.
            var result = new NetworkResult(
                response?.StatusCode ?? HttpStatusCode.InternalServerError,
                response?.ReasonPhrase,
                response?.ReasonPhrase);

            // Result and ErrorMessage both hold the reason phrase; the actual body is kept only in
            // ResponseBody.
            if (response?.Content != null)
            {
                // This is what we want to log for the timeline view to correlate properly
                result.ResponseBody = await response.Content.ReadAsStringAsync();
            }

            return result;
        }

        /// <summary>
        /// Produces an INetworkResult by reading both status code and content.
        /// </summary>
        /// <param name="response">The networkresult response</param>
        /// <returns>A synchronously blocked building of a network result</returns>
        [System.Obsolete("Use FromHttpMessageResponseAsync instead to avoid blocking the thread.")]
        public static INetworkResult FromHttpMessageResponse(HttpResponseMessage response)
        {
            // Blocks the calling thread until the body has been read; this can deadlock on a
            // thread with a single-threaded synchronization context.
            var result = new NetworkResult(
                response?.StatusCode ?? HttpStatusCode.InternalServerError,
                response?.ReasonPhrase,
                response?.ReasonPhrase);

            if (response?.Content != null)
            {
                // This is what we want to log for the timeline view to correlate properly
                result.ResponseBody = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }

            return result;
        }
    }
}
