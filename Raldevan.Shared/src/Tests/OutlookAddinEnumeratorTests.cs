/*
 * Runs OutlookAddinEnumerator against the real machine with no mocks, so the results depend on
 * what is installed there. The assertions therefore check shapes that hold for any count,
 * including zero add-ins. Enumerate returns the add-in list and reports non-fatal errors through
 * an out parameter. EnumerateForLogging returns a record holding the add-ins, the errors, a count,
 * the elapsed time, a timestamp and the machine and user names. TestContext output shows what was
 * found without affecting the result.
 */
using System.Diagnostics;
using Raldevan.Shared.Models;
using NUnit.Framework;

namespace Raldevan.Shared.Tests
{
    [TestFixture]
    public class OutlookAddinEnumeratorTests
    {
        [Test]
        public void Enumerate_ShouldReturnListWithoutException()
        {
            // Act
            var addins = OutlookAddinEnumerator.Enumerate(out var errors);

            // Assert
            Assert.That(addins, Is.Not.Null);
            // The errors list must be non-null even when nothing went wrong, so callers can read
            // its Count without a null check.
            Assert.That(errors, Is.Not.Null);
            
            TestContext.WriteLine($"Found {addins.Count} Outlook add-ins");
            TestContext.WriteLine($"Encountered {errors.Count} non-fatal errors");
            
            foreach (var addin in addins)
            {
                // Each add-in's name, type, enabled state and version are written to the output so
                // a run can be inspected by hand.
                TestContext.WriteLine($"  - {addin.Name} ({addin.Type}, {addin.EnabledState}, v{addin.Version})");
            }
        }

        [Test]
        public void EnumerateForLogging_ShouldReturnValidLogRecord()
        {
            // Act
            var logRecord = OutlookAddinEnumerator.EnumerateForLogging();

            // Assert
            Assert.That(logRecord, Is.Not.Null);
            // A default DateTime would mean the timestamp was never set.
            Assert.That(logRecord.Timestamp, Is.Not.EqualTo(default(DateTime)));
            Assert.That(logRecord.MachineName, Is.Not.Null.And.Not.Empty);
            Assert.That(logRecord.UserName, Is.Not.Null.And.Not.Empty);
            Assert.That(logRecord.AddinsCount, Is.GreaterThanOrEqualTo(0));
            Assert.That(logRecord.ElapsedMilliseconds, Is.GreaterThanOrEqualTo(0));
            Assert.That(logRecord.Addins, Is.Not.Null);
            Assert.That(logRecord.Errors, Is.Not.Null);
            // The count field must agree with the list, so a log reader can rely on either one.
            Assert.That(logRecord.AddinsCount, Is.EqualTo(logRecord.Addins.Count));
            
            TestContext.WriteLine($"Enumeration took {logRecord.ElapsedMilliseconds}ms");
        }

        [Test]
        public void Enumerate_ShouldCompleteWithinTimeBudget()
        {
            // Arrange
            const int timeBudgetMs = 2000; // 2 seconds should be plenty
            // The stopwatch times only the single Enumerate call. That call must finish in under
            // 2000 ms on the machine running the test.
            var sw = Stopwatch.StartNew();

            // Act
            var addins = OutlookAddinEnumerator.Enumerate(out var errors);

            // Assert
            sw.Stop();
            TestContext.WriteLine($"Enumeration completed in {sw.ElapsedMilliseconds}ms");
            Assert.That(sw.ElapsedMilliseconds, Is.LessThan(timeBudgetMs),
                $"Enumeration should complete within {timeBudgetMs}ms, took {sw.ElapsedMilliseconds}ms");
        }

        /// <summary>
        /// On a machine with no add-ins the loop runs zero times, and the test passes without
        /// asserting anything.
        /// </summary>
        [Test]
        public void Enumerate_AllAddins_ShouldHaveRequiredFields()
        {
            // Act
            var addins = OutlookAddinEnumerator.Enumerate(out var _);

            // Assert
            foreach (var addin in addins)
            {
                Assert.That(addin.ProgId, Is.Not.Null.And.Not.Empty, "ProgId should not be null or empty");
                Assert.That(addin.Name, Is.Not.Null.And.Not.Empty, "Name should not be null or empty");
                Assert.That(addin.Version, Is.Not.Null.And.Not.Empty, "Version should not be null or empty");
                Assert.That(addin.Source, Is.Not.Null.And.Not.Empty, "Source should not be null or empty");
                // Type must be COM or VSTO, and EnabledState must be one of the three listed
                // values. Any other value fails the test.
                Assert.That(addin.Type, Is.AnyOf(OutlookAddinType.COM, OutlookAddinType.VSTO), "Type should be COM or VSTO");
                Assert.That(addin.EnabledState, Is.AnyOf(
                    OutlookAddinEnabledState.Disabled,
                    OutlookAddinEnabledState.Enabled,
                    OutlookAddinEnabledState.SoftDisabled), "EnabledState should be a valid value");
            }
        }

        [Test]
        public void Enumerate_ShouldNotHaveDuplicateProgIds()
        {
            // Act
            var addins = OutlookAddinEnumerator.Enumerate(out var _);

            // Assert
            var progIds = addins.Select(a => a.ProgId.ToLowerInvariant()).ToList();
            var distinctProgIds = progIds.Distinct().ToList();
            Assert.That(progIds.Count, Is.EqualTo(distinctProgIds.Count), 
                "Should not have duplicate ProgIds after de-duplication");
        }
    }
}
