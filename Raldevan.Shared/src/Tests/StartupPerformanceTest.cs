/*
 * Times and stresses FeatureManager construction and repeated GetFlag reads, using only a mocked
 * logger. Each test builds its own manager and measures either wall-clock time with Stopwatch or
 * heap growth with GC.GetTotalMemory, then compares the result with a fixed millisecond or byte
 * limit. The reads use "agentConfigurationRefreshInterval" with a double default through
 * "ConfigServiceProvider", and "sentry-native-config" with a SentryNativeConfiguration default
 * through "LaunchDarklyProvider". The last test reads one flag from ten tasks at once and checks
 * that every read agrees.
 */
using System.Diagnostics;
using Raldevan.Base.Interfaces;
using Raldevan.Shared.Configuration.FeatureManager;
using Raldevan.Shared.Sentry;
using Moq;
using NUnit.Framework;

namespace Raldevan.Shared.Tests
{
    /// <summary>
    /// Performance tests to verify the startup performance improvements.
    /// These tests measure the time taken for feature flag operations.
    /// </summary>
    [TestFixture]
    public class StartupPerformanceTest
    {
        [Test]
        public void FeatureManager_Construction_ShouldCompleteQuickly()
        {
            // Arrange
            var loggerMock = new Mock<ILogger>();
            // The stopwatch starts just before construction and stops right after it, so only the
            // constructor is timed and the assertions fall outside the measured span.
            var stopwatch = Stopwatch.StartNew();
            
            // Act
            var featureManager = new global::Raldevan.Shared.Configuration.FeatureManager.FeatureManager(loggerMock.Object);
            stopwatch.Stop();
            
            // Assert
            Assert.That(featureManager, Is.Not.Null);
            Assert.That(stopwatch.ElapsedMilliseconds, Is.LessThan(100), 
                "FeatureManager construction should complete in under 100ms");
        }
        
        [Test]
        public void FeatureManager_MultipleConstructions_ShouldBeConsistent()
        {
            // Arrange
            var loggerMock = new Mock<ILogger>();
            // ElapsedMilliseconds is a whole number of milliseconds, so each entry is truncated: a
            // 0.9 ms run is recorded as 0.
            var times = new List<long>();
            
            // Act - Multiple constructions to test consistency
            for (int i = 0; i < 5; i++)
            {
                var stopwatch = Stopwatch.StartNew();
                // FeatureManager is both the class and the last part of its namespace, so it is
                // named in full from the global root to make sure it resolves to the class.
                var featureManager = new global::Raldevan.Shared.Configuration.FeatureManager.FeatureManager(loggerMock.Object);
                stopwatch.Stop();
                times.Add(stopwatch.ElapsedMilliseconds);
                
                Assert.That(featureManager, Is.Not.Null);
            }
            
            // Assert - All constructions should be reasonably fast
            Assert.That(times.Max(), Is.LessThan(200), 
                "No construction should take more than 200ms");
            // With five samples, the average stays under 100 only if the sum is under 500 ms. For
            // example, 180 + 4 × 70 = 460 passes, while one 199 ms run plus four 80 ms runs sums
            // to 519 and fails, even though every run passes the maximum check.
            Assert.That(times.Average(), Is.LessThan(100), 
                "Average construction time should be under 100ms");
        }
        
        [Test]
        public void GetFlag_PerformanceTest_ShouldBeOptimized()
        {
            // Arrange
            var loggerMock = new Mock<ILogger>();
            var featureManager = new global::Raldevan.Shared.Configuration.FeatureManager.FeatureManager(loggerMock.Object);
            
            // Act - Test multiple flag retrievals
            var stopwatch = Stopwatch.StartNew();
            
            // The assertion runs inside the timed loop, so its cost counts toward the limit; 1000
            // calls in 10 ms leaves about 10 microseconds per call, assertion included.
            for (int i = 0; i < 1000; i++)
            {
                var result = featureManager.GetFlag<double>("agentConfigurationRefreshInterval", 60.0, "ConfigServiceProvider");
                Assert.That(result, Is.EqualTo(60.0));
            }
            
            stopwatch.Stop();
            
            // Assert
            Assert.That(stopwatch.ElapsedMilliseconds, Is.LessThan(10), 
                "1000 GetFlag calls should complete in under 10ms");
        }
        
        [Test]
        public void GetFlag_PersistedVsNonPersisted_ShouldHaveSimilarPerformance()
        {
            // Arrange
            var loggerMock = new Mock<ILogger>();
            var featureManager = new global::Raldevan.Shared.Configuration.FeatureManager.FeatureManager(loggerMock.Object);
            const int iterations = 500;
            
            // Pre-warm the cache and JIT
            for (int i = 0; i < 10; i++)
            {
                // Ten untimed reads of both flags run first, so JIT compilation and any first-call
                // setup fall outside the two timed loops.
                featureManager.GetFlag<double>("agentConfigurationRefreshInterval", 60.0, "ConfigServiceProvider");
                featureManager.GetFlag<SentryNativeConfiguration>("sentry-native-config", SentryNativeConfiguration.Default, "LaunchDarklyProvider");
            }
            
            // Test non-persisted flag performance
            var nonPersistedStopwatch = Stopwatch.StartNew();
            for (int i = 0; i < iterations; i++)
            {
                var result = featureManager.GetFlag<double>("agentConfigurationRefreshInterval", 60.0, "ConfigServiceProvider");
                Assert.That(result, Is.EqualTo(60.0));
            }
            nonPersistedStopwatch.Stop();
            
            // Test persisted flag performance
            var persistedStopwatch = Stopwatch.StartNew();
            for (int i = 0; i < iterations; i++)
            {
                var result = featureManager.GetFlag<SentryNativeConfiguration>("sentry-native-config", SentryNativeConfiguration.Default, "LaunchDarklyProvider");
                Assert.That(result, Is.Not.Null);
                Assert.That(result, Is.InstanceOf<SentryNativeConfiguration>());
            }
            persistedStopwatch.Stop();
            
            // Assert - Both should be fast
            Assert.That(nonPersistedStopwatch.ElapsedMilliseconds, Is.LessThan(20), 
                $"Non-persisted flags should be fast (500 iterations took {nonPersistedStopwatch.ElapsedMilliseconds}ms)");
            Assert.That(persistedStopwatch.ElapsedMilliseconds, Is.LessThan(50), 
                $"Persisted flags should still be reasonably fast (500 iterations took {persistedStopwatch.ElapsedMilliseconds}ms)");
            
            // They should have similar performance (within 50ms of each other)
            var performanceDifference = persistedStopwatch.ElapsedMilliseconds - nonPersistedStopwatch.ElapsedMilliseconds;
            // The difference is the second loop's time minus the first loop's time, so it is
            // negative when the second loop was faster and then passes. For example, 30 ms against
            // 12 ms gives 18, which is under the 50 ms bound.
            Assert.That(performanceDifference, Is.LessThan(50), 
                $"Performance difference between persisted and non-persisted flags should be reasonable (difference: {performanceDifference}ms)");
        }
        
        [Test]
        public void FeatureManager_MemoryUsage_ShouldBeReasonable()
        {
            // Arrange
            var loggerMock = new Mock<ILogger>();
            
            // Force garbage collection to get baseline
            GC.Collect();
            // Collect, wait for finalizers, then collect again: objects that are freed only after
            // their finalizers run are reclaimed by the second pass, which gives a steadier
            // baseline.
            GC.WaitForPendingFinalizers();
            GC.Collect();
            var memoryBefore = GC.GetTotalMemory(false);
            
            // Act - Create a FeatureManager instance
            var featureManager = new global::Raldevan.Shared.Configuration.FeatureManager.FeatureManager(loggerMock.Object);
            
            // Trigger some flag evaluations to populate cache
            for (int i = 0; i < 100; i++)
            {
                // The 100 keys are all distinct, from "test-flag-0" to "test-flag-99", so any
                // per-key state the manager keeps grows with the loop instead of being reused.
                featureManager.GetFlag($"test-flag-{i}", "default", "ConfigServiceProvider");
            }
            
            // Force garbage collection
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            var memoryAfter = GC.GetTotalMemory(false);
            
            // The increase counts every allocation still reachable between the two readings, and
            // it must stay under 1024 × 1024 = 1,048,576 bytes.
            var memoryIncrease = memoryAfter - memoryBefore;
            
            // Assert - Memory increase should be reasonable (less than 1MB)
            Assert.That(memoryIncrease, Is.LessThan(1024 * 1024), 
                $"Memory increase should be reasonable, but was {memoryIncrease} bytes");
        }
        
        [Test]
        public void FeatureManager_ThreadSafety_ShouldHandleConcurrentAccess()
        {
            // Arrange
            var loggerMock = new Mock<ILogger>();
            var featureManager = new global::Raldevan.Shared.Configuration.FeatureManager.FeatureManager(loggerMock.Object);
            var tasks = new List<Task>();
            // List<double> is not safe for concurrent writes, so each Add is done under
            // lockObject. GetFlag itself is called without a lock, so the manager sees real
            // concurrent access.
            var results = new List<double>();
            var lockObject = new object();
            
            // Act - Multiple threads accessing flags simultaneously
            for (int i = 0; i < 10; i++)
            {
                var task = Task.Run(() =>
                {
                    for (int j = 0; j < 100; j++)
                    {
                        var result = featureManager.GetFlag<double>("agentConfigurationRefreshInterval", 60.0, "ConfigServiceProvider");
                        lock (lockObject)
                        {
                            results.Add(result);
                        }
                    }
                });
                tasks.Add(task);
            }
            
            // WaitAll blocks until all ten tasks finish and rethrows their exceptions wrapped in
            // an AggregateException, so the count check below sees every result.
            Task.WaitAll(tasks.ToArray());
            
            // Assert - All results should be consistent
            Assert.That(results.Count, Is.EqualTo(1000));
            // Ten tasks of 100 reads each produce the 1000 results, and each one must equal the
            // 60.0 default passed to GetFlag.
            Assert.That(results.All(r => r == 60.0), Is.True, 
                "All concurrent flag access should return correct values");
        }
    }
}
