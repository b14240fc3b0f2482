using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Raldevan.Base.Interfaces;

namespace Raldevan.Interfaces.Networking;

/// <summary>
/// Authorized JSON calls to the program's services.
/// </summary>
public interface INetworkManager
{
    Task<INetworkResult> GetAsync(Uri uri, string accessToken = null);
    Task<INetworkResult> PostAsync(Uri uri, string accessToken, string serializedBody);
    Task<INetworkResult> AssistantPingsAsync(Uri uri, string accessToken, string serializedBody);
    string SerializeObject(object body);
    bool IsSuccessStatusCode(HttpStatusCode statusCode);
    bool IsAuthErrorStatusCode(HttpStatusCode statusCode);
}

/// <summary>
/// Sends one request with the retry and timeout rules of the network configuration.
/// </summary>
public interface INetworkPolicy
{
    Task<INetworkResult> SendAsync(HttpMethod method, Uri uri, string serializedRequestBody, string accessToken);
}
