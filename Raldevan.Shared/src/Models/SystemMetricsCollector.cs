/*
 * Logs a debug snapshot of this process's resource use whenever Collect is called, but only while
 * the CollectMetrics flag is on. The constructor sets up two performance counters for the current
 * process by name. If that fails, the counters stay null and each reading falls back to 0.
 * NumWaitingNotifications is set by outside code and reported as it stands.
 */
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using static Raldevan.Shared.Configuration.FeatureManager.FeatureCatalog;
using System;
using System.Diagnostics;

namespace Raldevan.Shared.Models;

public class SystemMetricsCollector : ISystemMetricsCollector
{
    private readonly ILogger _logger;
    private readonly IFeatureManager _featureManager;
    private readonly PerformanceCounter _ramCounter;
    private readonly PerformanceCounter _cpuCounter;

    private readonly DateTime _processStartTimeUtc;

    public SystemMetricsCollector(ILogger logger, IFeatureManager featureManager)
    {
        _logger = logger;
        _featureManager = featureManager;

        try
        {
            // If this throws, both counters stay null and the start time keeps its default value.
            using var currentProcess = Process.GetProcessById(System.Environment.ProcessId);
            var processName = currentProcess.ProcessName;
            _processStartTimeUtc = currentProcess.StartTime.ToUniversalTime();

            _ramCounter = new PerformanceCounter("Process", "Private Bytes", processName);
            _cpuCounter = new PerformanceCounter("Process", "% Processor Time", processName);
        }
        catch (Exception ex)
        {
            _logger.Debug("Failed to initialize process performance counters", ex);
        }
    }

    public int NumWaitingNotifications { get; set; }

    public void Collect()
    {
        // The flag is read on each call, so collection can be switched on or off at run time.
        if (!CollectMetrics) return;

        try
        {
            // Private Bytes comes back in bytes; for example, 209715200 becomes 200 MB.
            var ramUsageInMb = (_ramCounter?.NextValue() ?? 0) / 1024 / 1024;
            var cpuRaw = _cpuCounter?.NextValue();
            // The Process CPU counter sums time across all cores, so 200 on an 8-core machine
            // becomes 25 percent. Its first NextValue reading is 0, because the counter needs two
            // samples.
            var cpuNormalized = (cpuRaw ?? 0) / System.Environment.ProcessorCount;
            var runningTime = DateTime.UtcNow - _processStartTimeUtc;
            var gc0 = GC.CollectionCount(0);
            var gc2 = GC.CollectionCount(2);
            using var current = Process.GetCurrentProcess();
            var handleCount = current.HandleCount;

            _logger.Debug("Process Metrics", data: new
            {
                CpuPercent = $"{cpuNormalized:N2}",
                RamMb = ramUsageInMb,
                Handles = handleCount,
                Gc0 = gc0,
                Gc2 = gc2,
                Minutes = (long)runningTime.TotalMinutes,
                NumWaitingNotifications = NumWaitingNotifications,
            });
        }
        catch (Exception ex)
        {
            _logger.Debug("Failed to collect process information", ex);
        }
    }

    private bool CollectMetrics => _featureManager.GetFlag(Feature.CollectMetrics);
}
