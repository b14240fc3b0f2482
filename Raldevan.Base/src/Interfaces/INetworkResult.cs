using System.Net;

namespace Raldevan.Base.Interfaces;

/// <summary>
/// The outcome of one network call: status, result text, error text and the body read.
/// </summary>
public interface INetworkResult
{
    HttpStatusCode StatusCode { get; set; }
    string Result { get; set; }
    string ErrorMessage { get; set; }
    string ResponseBody { get; set; }
    string GetLogMessage { get; }
    bool IsSuccessStatusCode();
}
