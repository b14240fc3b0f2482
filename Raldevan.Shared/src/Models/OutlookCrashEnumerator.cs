using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;

namespace Raldevan.Shared.Models;

/// <summary>
/// Static utility class for enumerating Outlook crashes from Windows Event Log.
/// </summary>
public static class OutlookCrashEnumerator
{
    private const int ApplicationErrorEventId = 1000;
    private const string ApplicationLogName = "Application";
    private const string OutlookProcessName = "OUTLOOK.EXE";
    private const int MaxEventsToProcess = 100;

    /// <summary>
    /// Convenience method for logging that enumerates Outlook crashes and creates a log record.
    /// </summary>
    public static OutlookCrashLogRecord EnumerateForLogging(int lookbackHours)
    {
        // A non-positive lookback skips the event log entirely and returns an empty, error-free
        // record.
        if (lookbackHours <= 0)
        {
            return new OutlookCrashLogRecord
            {
                CrashCount = 0,
                LookbackHours = lookbackHours,
                ElapsedMilliseconds = 0,
                Crashes = Array.Empty<OutlookCrashInfo>(),
                Error = null,
            };
        }

        var stopwatch = Stopwatch.StartNew();
        var crashes = new List<OutlookCrashInfo>();
        string? error = null;

        try
        {
            // Any failure, including the rethrown UnauthorizedAccessException, becomes the
            // record's Error with an empty crash list.
            crashes = EnumerateCrashes(lookbackHours);
        }
        catch (Exception ex)
        {
            error = $"Failed to query event log: {ex.Message}";
        }
        finally
        {
            stopwatch.Stop();
        }

        var result = new OutlookCrashLogRecord
        {
            CrashCount = crashes.Count,
            LookbackHours = lookbackHours,
            ElapsedMilliseconds = stopwatch.ElapsedMilliseconds,
            Crashes = crashes,
            Error = error,
        };

        return result;
    }

    /// <summary>
    /// Enumerates Outlook crashes from the Windows Event Log.
    /// </summary>
    private static List<OutlookCrashInfo> EnumerateCrashes(int lookbackHours)
    {
        var crashes = new List<OutlookCrashInfo>();
        var lookbackTime = DateTime.UtcNow.AddHours(-lookbackHours);
        // timediff is measured in milliseconds; 24 hours gives 86400000.
        var maxDurationMs = (long)TimeSpan.FromHours(lookbackHours).TotalMilliseconds;

        // Filter by EventID and time only; the process name is checked per event
        var query = $"*[System[(EventID={ApplicationErrorEventId}) and TimeCreated[timediff(@SystemTime) <= {maxDurationMs}]]]";

        try
        {
            var eventLogQuery = new EventLogQuery(ApplicationLogName, PathType.LogName, query);
            using var reader = new EventLogReader(eventLogQuery);

            var eventCount = 0;
            EventRecord? eventRecord;

            // The cap counts every event read, Outlook or not, so at most 100 Application Error
            // events are examined and later Outlook crashes can be missed.
            while ((eventRecord = reader.ReadEvent()) != null && eventCount < MaxEventsToProcess)
            {
                eventCount++;

                // EventRecord holds a native handle, so each one is disposed whether or not it
                // parses.
                using (eventRecord)
                {
                    var crash = TryParseOutlookCrash(eventRecord, lookbackTime);
                    if (crash != null)
                    {
                        crashes.Add(crash);
                    }
                }
            }
        }
        catch (UnauthorizedAccessException)
        {
            // Permission denied - propagate to the caller
            throw;
        }
        catch (EventLogNotFoundException)
        {
            // Event log doesn't exist - return empty list
        }

        // Sort by most recent first
        crashes.Sort((crashA, crashB) => crashB.CrashTime.CompareTo(crashA.CrashTime));

        return crashes;
    }

    /// <summary>
    /// Attempts to parse an event record as an Outlook crash.
    /// </summary>
    private static OutlookCrashInfo? TryParseOutlookCrash(EventRecord eventRecord, DateTime lookbackTime)
    {
        // Re-checks the time in code as well as in the query; events without a timestamp are
        // dropped.
        if (!eventRecord.TimeCreated.HasValue || eventRecord.TimeCreated.Value.ToUniversalTime() < lookbackTime)
        {
            return null;
        }

        try
        {
            // Event 1000 properties used here:
            // [0] = Process name (OUTLOOK.EXE)
            // [1] = Outlook version
            // [3] = Faulting module (outllib.dll, etc.)
            // [6] = Exception code

            var properties = eventRecord.Properties;
            // At least 7 properties are needed because index 6 is read below.
            if (properties == null || properties.Count < 7)
            {
                return null;
            }

            var processName = properties[0]?.Value?.ToString();
            if (string.IsNullOrEmpty(processName) || !processName.Equals(OutlookProcessName, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            var outlookVersion = properties[1]?.Value?.ToString();

            var faultingModule = properties[3]?.Value?.ToString();

            var exceptionCodeRaw = properties[6]?.Value?.ToString();
            var exceptionCode = FormatExceptionCode(exceptionCodeRaw);

            var crashTime = eventRecord.TimeCreated.Value.ToUniversalTime();

            var result = new OutlookCrashInfo
            {
                CrashTime = crashTime,
                ExceptionCode = exceptionCode,
                FaultingModule = faultingModule,
                OutlookVersion = outlookVersion,
            };

            return result;
        }
        catch
        {
            // Skip malformed events
        }

        return null;
    }

    /// <summary>
    /// Formats an exception code for consistent output.
    /// </summary>
    private static string? FormatExceptionCode(string? exceptionCodeRaw)
    {
        if (string.IsNullOrEmpty(exceptionCodeRaw))
        {
            return null;
        }

        // Try to parse as decimal
        if (long.TryParse(exceptionCodeRaw, out var code))
        {
            // Always format as 0xXXXXXXXX (hex with leading zeros)
            return $"0x{((uint)code):x8}";
        }

        // Values that are not decimal, such as ones already in hex, are returned unchanged.
        return exceptionCodeRaw;
    }
}
