using System;
using System.Runtime.CompilerServices;

namespace Raldevan.Base.Interfaces;

/// <summary>
/// Forwards the argument names callers use (data, args, properties, customProperties, caller,
/// exceptionData, logSend) and an object passed third to the ILogger members: the object is the
/// data item, caller the member name, exceptionData the error info and logSend the Sentry switch.
/// </summary>
public static class LoggerArgumentExtensions
{
    public static void Debug(this ILogger logger, string message, Exception? ex = null, object? data = null,
        object? args = null, object? properties = null, object? customProperties = null, object? exceptionData = null,
        string? caller = null, bool logSend = false, [CallerMemberName] string memberName = "",
        [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        => logger.Debug(message, ex, caller ?? memberName, sourceFilePath, sourceLineNumber,
            data ?? args ?? properties ?? customProperties, exceptionData, logSend);

    public static void Info(this ILogger logger, string message, Exception? ex = null, object? data = null,
        object? args = null, object? properties = null, object? customProperties = null, object? exceptionData = null,
        string? caller = null, [CallerMemberName] string memberName = "",
        [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        => logger.Info(message, ex, caller ?? memberName, sourceFilePath, sourceLineNumber,
            data ?? args ?? properties ?? customProperties, exceptionData);

    public static void Warn(this ILogger logger, string message, Exception? ex = null, object? data = null,
        object? args = null, object? properties = null, object? customProperties = null, object? exceptionData = null,
        string? caller = null, bool logSend = false, [CallerMemberName] string memberName = "",
        [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        => logger.Warn(message, ex, caller ?? memberName, sourceFilePath, sourceLineNumber,
            data ?? args ?? properties ?? customProperties, exceptionData, logSend);

    public static void Error(this ILogger logger, string message, Exception? ex = null, object? data = null,
        object? args = null, object? properties = null, object? customProperties = null, object? exceptionData = null,
        string? caller = null, bool logSend = false, [CallerMemberName] string memberName = "",
        [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        => logger.Error(message, ex, caller ?? memberName, sourceFilePath, sourceLineNumber,
            data ?? args ?? properties ?? customProperties, exceptionData, logSend);

    public static void Fatal(this ILogger logger, string message, Exception? ex = null, object? data = null,
        object? args = null, object? properties = null, object? customProperties = null, object? exceptionData = null,
        string? caller = null, bool logSend = false, [CallerMemberName] string memberName = "",
        [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        => logger.Fatal(message, ex, caller ?? memberName, sourceFilePath, sourceLineNumber,
            data ?? args ?? properties ?? customProperties, exceptionData, logSend);
}
