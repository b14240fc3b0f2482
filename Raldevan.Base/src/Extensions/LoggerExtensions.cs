/*
 * Threading assertions that log, rather than throw, when the calling thread is not in the expected
 * COM apartment. The Caller attributes supply the calling member, file path and line, so callers
 * pass only the logger.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Raldevan.Base.Interfaces;

namespace Raldevan.Base.Extensions;

public static class LoggerExtensions
{
    public static void IsStaAssert(
        this ILogger logger,
        [CallerMemberName] string memberName = "",
        [CallerFilePath] string sourceFilePath = "",
        [CallerLineNumber] int sourceLineNumber = 0)
    {
        // An STA thread returns at once, so a passing check costs one apartment query and logs
        // nothing.
        if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
        {
            return;
        }
        // The message adds the full Environment.StackTrace, because the caller details alone name
        // only the member that asserted.
        var message = $"Threading assertion failed in {memberName} at {sourceFilePath}:{sourceLineNumber}. " +
                      $"Expected STA, but was {Thread.CurrentThread.GetApartmentState()}.\n" +
                      $"Stack Trace:\n{Environment.StackTrace}";
        logger.Error(message);
    }
    
    public static void IsMtaAssert(
        this ILogger logger,
        [CallerMemberName] string memberName = "",
        [CallerFilePath] string sourceFilePath = "",
        [CallerLineNumber] int sourceLineNumber = 0)
    {
        if (Thread.CurrentThread.GetApartmentState() == ApartmentState.MTA)
        {
            return;
        }
        var message = $"Threading assertion failed in {memberName} at {sourceFilePath}:{sourceLineNumber}. " +
                      $"Expected MTA, but was {Thread.CurrentThread.GetApartmentState()}.\n" +
                      $"Stack Trace:\n{Environment.StackTrace}";
        logger.Error(message);
    }
}
