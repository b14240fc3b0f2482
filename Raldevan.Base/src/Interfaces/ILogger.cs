using System;
using System.Runtime.CompilerServices;

namespace Raldevan.Base.Interfaces;

/// <summary>
/// The logging surface every part writes to; LogManager sends it to the log pipeline, NullLogger drops it.
/// </summary>
public interface ILogger
{
    /// <summary>
    /// The caller parameters are filled in by the compiler at each call site and are not meant to
    /// be passed by hand.
    /// </summary>
    void Debug(string message, Exception? ex = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, object? dataItem = null, object? errorInfo = null, bool sendToSentry = false);
    /// <summary>
    /// Info is the only level without a sendToSentry switch.
    /// </summary>
    void Info(string message, Exception? ex = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, object? dataItem = null, object? errorInfo = null);
    void Warn(string message, Exception? ex = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, object? dataItem = null, object? errorInfo = null, bool sendToSentry = false);
    void Error(string message, Exception? ex = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, object? dataItem = null, object? errorInfo = null, bool sendToSentry = false);
    void Fatal(string message, Exception? ex = null, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0, object? dataItem = null, object? errorInfo = null, bool sendToSentry = false);
    /// <summary>
    /// isDebugMessage defaults to true for both debug helpers.
    /// </summary>
    void LogDebugInfo(string message, object? obj = null, bool isDebugMessage = true);
    void LogDebugMemCache(string message, object? obj = null, bool isDebugMessage = true);
    void SetCurrentUser(IUser user);
    /// <summary>
    /// This overload takes the id and address directly, for when no IUser is at hand.
    /// </summary>
    void SetCurrentUser(string userId, string userEmailAddress);
}
