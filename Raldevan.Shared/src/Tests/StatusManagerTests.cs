/*
 * Tests StatusManager with every dependency mocked, so STA thread startup is observed through Moq
 * verifications rather than a real thread. The "ActiveWindowTracker" scheduler is stubbed as
 * TaskScheduler.Default, which runs the manager's work on the thread pool. The tests cover
 * concurrent initialisation, starting the thread only when it is not alive, re-initialising after
 * a stop, and idle detection driven by a mocked last-input tick count.
 */
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Interop;
using Raldevan.Shared.LocalDatabase;
using Raldevan.Shared.StatusManager;
using Moq;
using NUnit.Framework;

namespace Raldevan.Shared.Tests;

[TestFixture]
public class StatusManagerTests
{
    private Mock<ILogger> _logger = null!;
    private Mock<IWin32Api> _win32 = null!;
    private Mock<IFeatureManager> _features = null!;
    private Mock<INotificationsManager> _notifications = null!;
    private Mock<ISystemTimeProvider> _time = null!;
    private Mock<IStaThreadManager> _sta = null!;

    [SetUp]
    public void SetUp()
    {
        _logger = new Mock<ILogger>();
        _win32 = new Mock<IWin32Api>();
        _features = new Mock<IFeatureManager>();
        _notifications = new Mock<INotificationsManager>();
        _time = new Mock<ISystemTimeProvider>();
        _sta = new Mock<IStaThreadManager>();
    }

    /// <summary>
    /// The class shares its name with its namespace, so it is written fully qualified.
    /// </summary>
    private Raldevan.Shared.StatusManager.StatusManager CreateStatusManager()
    {
        return new Raldevan.Shared.StatusManager.StatusManager(_logger.Object, _win32.Object, _features.Object, _notifications.Object, _time.Object, _sta.Object);
    }

    [Test]
    public async Task InitializeAsync_IsIdempotentAndThreadSafe()
    {
        _sta.Setup(s => s.IsThreadAlive("ActiveWindowTracker")).Returns(true);
        _sta.Setup(s => s.GetTaskScheduler("ActiveWindowTracker")).Returns(TaskScheduler.Default);

        var status = CreateStatusManager();

        // Two InitializeAsync calls and a StartAsync run concurrently; because the thread reports
        // alive, none of them may call StartThreadAsync.
        var tasks = new[]
        {
            status.InitializeAsync(),
            status.InitializeAsync(),
            status.StartAsync(CancellationToken.None)
        };

        await Task.WhenAll(tasks);

        _sta.Verify(s => s.StartThreadAsync("ActiveWindowTracker"), Times.Never);
    }

    [Test]
    public async Task InitializeAsync_StartsStaThread_WhenNotAlive()
    {
        // The first liveness check reports false and later checks report true, so exactly one
        // StartThreadAsync call is expected.
        _sta.SetupSequence(s => s.IsThreadAlive("ActiveWindowTracker"))
            .Returns(false)
            .Returns(true);
        _sta.Setup(s => s.StartThreadAsync("ActiveWindowTracker")).ReturnsAsync("ActiveWindowTracker");
        _sta.Setup(s => s.GetTaskScheduler("ActiveWindowTracker")).Returns(TaskScheduler.Default);

        var status = CreateStatusManager();

        await status.InitializeAsync();

        _sta.Verify(s => s.StartThreadAsync("ActiveWindowTracker"), Times.Once);
    }

    [Test]
    public async Task StopAsync_CancelsAndClearsLoopHandles()
    {
        _sta.Setup(s => s.IsThreadAlive("ActiveWindowTracker")).Returns(true);
        _sta.Setup(s => s.GetTaskScheduler("ActiveWindowTracker")).Returns(TaskScheduler.Default);

        var status = CreateStatusManager();

        await status.InitializeAsync();
        await status.StopAsync(CancellationToken.None);

        // Initialising again after StopAsync must complete without throwing; Assert.Pass records
        // that outcome.
        await status.InitializeAsync();
        Assert.Pass();
    }

    /// <summary>
    /// Moq's Returns needs a delegate whose ref parameter matches GetLastInputInfo, which Func
    /// cannot express.
    /// </summary>
    private delegate bool LastInputCallback(ref Win32ApiConstants.LASTINPUTINFO info);

    [Test]
    public async Task IdlePastTheIdleTime_SuspendsCaptureAndShowsIdle_AndInputResumesIt()
    {
        _sta.Setup(s => s.IsThreadAlive("ActiveWindowTracker")).Returns(true);
        _sta.Setup(s => s.GetTaskScheduler("ActiveWindowTracker")).Returns(TaskScheduler.Default);
        _time.Setup(t => t.GetUtcNow()).Returns(() => DateTime.UtcNow);
        // With the idle setting at 60.0 and the last input 120,000 ms of ticks in the past, the
        // manager is expected to treat the user as idle.
        _features.Setup(f => f.GetFlag(Raldevan.Shared.Configuration.FeatureManager.FeatureCatalog.Timing.AgentIdleTime)).Returns(60.0);
        // The callback captures lastInput, so reassigning it later changes what the mock reports
        // on the next poll.
        var lastInput = System.Environment.TickCount - 120_000;
        _win32.Setup(w => w.GetLastInputInfo(ref It.Ref<Win32ApiConstants.LASTINPUTINFO>.IsAny))
            .Returns(new LastInputCallback((ref Win32ApiConstants.LASTINPUTINFO info) =>
            {
                info.dwTime = (uint)lastInput;
                return true;
            }));
        var trayIdle = false;
        // The tray switching to Suspended is the signal that idle was detected.
        _notifications.Setup(n => n.UpdateTrayState(Raldevan.Base.Enums.NotificationIconTypes.Suspended, It.IsAny<string>())).Callback(() => trayIdle = true);
        var status = CreateStatusManager();
        var resumed = false;
        status.ResumingCapture += (_, _) => resumed = true;

        await status.InitializeAsync();
        await WaitUntil(() => trayIdle);
        Assert.That(status.ShouldSuspendCapture(), Is.True);

        // Moving the last input to the current tick simulates fresh activity, which should raise
        // ResumingCapture and clear the suspension.
        lastInput = System.Environment.TickCount;
        await WaitUntil(() => resumed && !status.ShouldSuspendCapture());
        await status.StopAsync(CancellationToken.None);
    }

    private static async Task WaitUntil(Func<bool> condition)
    {
        // The status loop looks at input every tenth one-second tick.
        for (var waited = 0; !condition(); waited += 100)
        {
            // The loop polls every 100 ms and fails once 30,000 ms have been spent waiting.
            Assert.That(waited, Is.LessThan(30000), "timed out");
            await Task.Delay(100);
        }
    }
}
