/*
 * Provides a logger whose methods all have empty bodies, so messages, exceptions, data items and
 * user details passed in are discarded and nothing is written or sent. Caller-info attributes
 * still fill in the member name, file path and source line at each call site, but those values go
 * unused. Any code that needs an ILogger can take this one without producing output.
 */
using System;
using Raldevan.Base.Interfaces;
using System.Runtime.CompilerServices;

namespace Raldevan.Assistant.Forms;

internal class NullLogger : ILogger
{
    /// <summary>
    /// The sendToSentry flag is accepted here and in Error, Fatal and Warn but has no effect.
    /// </summary>
    public void Debug(string message, Exception? ex = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, object? dataItem = null, object? errorInfo = null, bool sendToSentry = false)
    {
    }
    public void Error(string message, Exception? ex = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, object? dataItem = null, object? errorInfo = null, bool sendToSentry = false)
    {
    }
    public void Fatal(string message, Exception? ex = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, object? dataItem = null, object? errorInfo = null, bool sendToSentry = false)
    {
    }
    /// <summary>
    /// Unlike the other level methods, Info takes no sendToSentry parameter.
    /// </summary>
    public void Info(string message, Exception? ex = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, object? dataItem = null, object? errorInfo = null)
    {
    }
    /// <summary>
    /// The object and the isDebugMessage flag are ignored here and in LogDebugMemCache.
    /// </summary>
    public void LogDebugInfo(string message, object? obj = null, bool isDebugMessage = true)
    {
    }
    public void LogDebugMemCache(string message, object? obj = null, bool isDebugMessage = true)
    {
    }
    /// <summary>
    /// Neither SetCurrentUser overload stores anything, so no user context is kept for later calls.
    /// </summary>
    public void SetCurrentUser(IUser user)
    {
    }
    public void SetCurrentUser(string userId, string userEmailAddress)
    {
    }
    public void Warn(string message, Exception? ex = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, object? dataItem = null, object? errorInfo = null, bool sendToSentry = false)
    {
    }
}
