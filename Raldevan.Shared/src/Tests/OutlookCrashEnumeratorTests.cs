/*
 * NUnit tests for OutlookCrashEnumerator.EnumerateForLogging, with each test making its own
 * independent call. Zero and negative lookbacks must short-circuit to an empty result with no
 * error. Positive lookbacks read whatever crashes the machine actually has, so those tests assert
 * only properties that hold for any count, including none. Their output is also written to
 * TestContext so it can be checked by hand.
 */
using System;
using System.Diagnostics;
using Raldevan.Shared.Models;
using NUnit.Framework;

namespace Raldevan.Shared.Tests;

[TestFixture]
public class OutlookCrashEnumeratorTests
{
    [Test]
    public void EnumerateForLogging_WithZeroHours_ReturnsEmptyResult()
    {
        // Act
        var result = OutlookCrashEnumerator.EnumerateForLogging(lookbackHours: 0);

        // Assert
        Assert.That(result, Is.Not.Null);
        // The requested lookback is echoed back even though no search is expected to run.
        Assert.That(result.LookbackHours, Is.EqualTo(0));
        Assert.That(result.CrashCount, Is.EqualTo(0));
        Assert.That(result.Crashes, Is.Empty);
        // Zero elapsed time shows that the call returns before any timed enumeration starts.
        Assert.That(result.ElapsedMilliseconds, Is.EqualTo(0));
        Assert.That(result.Error, Is.Null);
    }

    [Test]
    public void EnumerateForLogging_WithNegativeHours_ReturnsEmptyResult()
    {
        // Act
        var result = OutlookCrashEnumerator.EnumerateForLogging(lookbackHours: -5);

        // Assert
        Assert.That(result, Is.Not.Null);
        // The negative value is reported exactly as passed, not clamped to zero.
        Assert.That(result.LookbackHours, Is.EqualTo(-5));
        Assert.That(result.CrashCount, Is.EqualTo(0));
        Assert.That(result.Crashes, Is.Empty);
        Assert.That(result.ElapsedMilliseconds, Is.EqualTo(0));
        Assert.That(result.Error, Is.Null);
    }

    [Test]
    public void EnumerateForLogging_WithPositiveHours_CompletesWithoutException()
    {
        // Act - just verify it completes without throwing
        var result = OutlookCrashEnumerator.EnumerateForLogging(lookbackHours: 24);

        // Assert
        Assert.That(result, Is.Not.Null);
        Assert.That(result.LookbackHours, Is.EqualTo(24));
        Assert.That(result.CrashCount, Is.GreaterThanOrEqualTo(0));
        Assert.That(result.Crashes, Is.Not.Null);
        // CrashCount must equal the number of items in Crashes, so the two cannot drift apart.
        Assert.That(result.Crashes.Count, Is.EqualTo(result.CrashCount));

        // Log the result for manual verification
        TestContext.WriteLine($"Found {result.CrashCount} Outlook crashes in last 24 hours");
        TestContext.WriteLine($"Enumeration took {result.ElapsedMilliseconds}ms");

        // A non-null Error is only logged, so an unavailable crash source does not fail this test.
        if (result.Error != null)
        {
            TestContext.WriteLine($"Error: {result.Error}");
        }

        foreach (var crash in result.Crashes)
        {
            // The "u" format prints the time in universal sortable form, such as 2020-01-31
            // 08:15:00Z.
            TestContext.WriteLine($"  - {crash.CrashTime:u}: {crash.ExceptionCode} in {crash.FaultingModule} (v{crash.OutlookVersion})");
        }
    }

    [Test]
    public void EnumerateForLogging_ShouldCompleteWithinTimeBudget()
    {
        // Arrange
        const int timeBudgetMs = 5000;  // 5 seconds

        // Act
        var stopwatch = Stopwatch.StartNew();
        var result = OutlookCrashEnumerator.EnumerateForLogging(24);
        stopwatch.Stop();

        // Assert
        TestContext.WriteLine($"Total enumeration time: {stopwatch.ElapsedMilliseconds}ms (internal: {result.ElapsedMilliseconds}ms)");
        // The external stopwatch also covers call overhead outside the result's own
        // ElapsedMilliseconds.
        Assert.That(stopwatch.ElapsedMilliseconds, Is.LessThan(timeBudgetMs),
            $"Enumeration should complete within {timeBudgetMs}ms, took {stopwatch.ElapsedMilliseconds}ms");
    }

    [Test]
    public void EnumerateForLogging_CrashRecords_HaveValidTimestamps()
    {
        // Act
        var result = OutlookCrashEnumerator.EnumerateForLogging(lookbackHours: 24);

        // Assert - All crash times should be within the lookback period
        var lookbackTime = DateTime.UtcNow.AddHours(-24);

        // With no crashes the loop does nothing, so the test passes.
        foreach (var crash in result.Crashes)
        {
            // CrashTime is compared with DateTime.UtcNow, so records are expected to carry UTC
            // times.
            Assert.That(crash.CrashTime, Is.GreaterThan(lookbackTime),
                "Crash time should be within lookback period");
            Assert.That(crash.CrashTime, Is.LessThanOrEqualTo(DateTime.UtcNow),
                "Crash time should not be in the future");
        }
    }

    [Test]
    public void EnumerateForLogging_CrashRecords_AreSortedByTimeDescending()
    {
        // Act
        var result = OutlookCrashEnumerator.EnumerateForLogging(lookbackHours: 168); // 1 week

        // Assert - Records should be sorted by crash time (most recent first)
        if (result.Crashes.Count > 1)
        {
            // The bound of Count - 1 keeps index + 1 in range while checking each adjacent pair.
            for (int index = 0; index < result.Crashes.Count - 1; index++)
            {
                // GreaterThanOrEqualTo lets two crashes share the same timestamp.
                Assert.That(result.Crashes[index].CrashTime, Is.GreaterThanOrEqualTo(result.Crashes[index + 1].CrashTime),
                    "Crashes should be sorted by time descending (most recent first)");
            }
        }
    }
}
