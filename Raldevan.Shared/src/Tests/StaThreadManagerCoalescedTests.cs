/*
 * Exercises the coalesced invoke and post paths of StaThreadManager against a real named STA
 * thread that SetUp starts and TearDown disposes. Calls sharing a key are expected to join the
 * in-flight leader's result, and calls with a new key or a finished leader run their own delegate.
 * The tests cover single-run joining, a follower's join timeout, blocking after repeated failures,
 * rejection while the thread is busy, and dropped duplicate posts. Ordering relies on
 * TaskCompletionSource signals, so the second caller is issued only after the first delegate has
 * actually started.
 */
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Shared.Threading;
using Moq;
using NUnit.Framework;


namespace Raldevan.Shared.Tests;

[TestFixture]
public class StaThreadManagerCoalescedTests
{
    private StaThreadManager _manager = null!;
    private Mock<ILogger> _logger = null!;
    private Mock<IFeatureManager> _features = null!;
    private const string ThreadName = "coalesce_thread";

    [SetUp]
    public async Task SetUp()
    {
        _logger = new Mock<ILogger>();
        _features = new Mock<IFeatureManager>();
        // Gives the blacklisted-apps feature lookup a fixed answer, so the manager does not depend
        // on real configuration.
        _features.Setup(f => f.GetFeatureValueAsync<string>(FeatureNames.BlacklistedApps))
                 .ReturnsAsync(string.Empty);
        _manager = new StaThreadManager(_logger.Object, _features.Object);
        // Every test begins with ThreadName alive; some tests start extra threads of their own.
        await _manager.StartThreadAsync(ThreadName);
    }

    [TearDown]
    public void TearDown()
    {
        _manager.Dispose();
    }

    [Test]
    public async Task InvokeAsyncCoalesced_SingleCaller_CompletesAndReturns()
    {
        var value = await _manager.InvokeAsyncCoalesced(
            ThreadName, "k1",
            TimeSpan.FromSeconds(1),
            async () => { await Task.Delay(10); return 42; });

        Assert.That(value, Is.EqualTo(42));
    }

    [Test]
    public async Task InvokeAsyncCoalesced_TwoCallers_SameKey_LeaderExecutesOnce_FollowerJoins()
    {
        var runCount = 0;
        // RunContinuationsAsynchronously stops the awaiting test code from running inline inside
        // the leader's delegate when TrySetResult fires.
        var tcsStart = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        var leader = _manager.InvokeAsyncCoalesced<int>(
            ThreadName, "k2",
            TimeSpan.FromSeconds(1),
            async () => { Interlocked.Increment(ref runCount); tcsStart.TrySetResult(true); await Task.Delay(100); return 7; });

        // Waits until the leader's delegate has begun, so the same-key call below finds an
        // in-flight leader rather than becoming a leader itself.
        await tcsStart.Task;

        // The follower's delegate returns 999, so getting 7 back with runCount at 1 shows it
        // joined the leader instead of running.
        var follower = _manager.InvokeAsyncCoalesced<int>(
            ThreadName, "k2",
            TimeSpan.FromSeconds(1),
            async () => 999);

        var leaderValue = await leader;
        var followerValue = await follower;
        Assert.That(leaderValue, Is.EqualTo(7));
        Assert.That(followerValue, Is.EqualTo(7));
        Assert.That(runCount, Is.EqualTo(1));
    }

    [Test]
    public async Task InvokeAsyncCoalesced_FollowerJoinTimesOut_ThrowsTimeout_LeaderStillCompletes()
    {
        var leaderStarted = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        var leader = _manager.InvokeAsyncCoalesced<int>(
            ThreadName, "k3",
            TimeSpan.FromSeconds(1),
            async () => { leaderStarted.TrySetResult(true); await Task.Delay(200); return 111; });

        await leaderStarted.Task;

        // The 50 ms join timeout is shorter than the leader's 200 ms delay, so the follower is
        // expected to give up while the leader still returns 111.
        var follower = _manager.InvokeAsyncCoalesced<int>(
            ThreadName, "k3",
            TimeSpan.FromMilliseconds(50),
            async () => 222);

        // Await follower and assert timeout
        Assert.ThrowsAsync<TimeoutException>(async () => await follower);

        // Leader still completes
        var leaderValue = await leader;
        Assert.That(leaderValue, Is.EqualTo(111));
    }

    [Test]
    public async Task InvokeAsyncCoalesced_CircuitBreaker_OpensAfterFailures_ThenBlocks()
    {
        var key = "k4";

        // Assert.ThrowsAsync waits for each call to fail before the loop continues, so the five
        // failures on k4 happen one after another, each as its own leader.
        for (int i = 0; i < 5; i++)
        {
            Assert.ThrowsAsync<InvalidOperationException>(async () => await _manager.InvokeAsyncCoalesced<int>(
                ThreadName, key, TimeSpan.FromMilliseconds(100),
                async () => { await Task.Delay(10); throw new InvalidOperationException("boom"); }));
        }

        // Gives continuations queued by the last failure a chance to run before the blocked-call
        // check.
        await Task.Yield();

        // Circuit opened now; next call should be blocked
        Assert.ThrowsAsync<ThreadPermanentlyBlockedException>(async () => await _manager.InvokeAsyncCoalesced<int>(
            ThreadName, key, TimeSpan.FromMilliseconds(100),
            async () => 1));
    }

    [Test]
    public async Task InvokeAsyncCoalesced_QueueLimitEnforced_RejectsWhenLimitReached()
    {
        var name = "queue_limit";
        // Uses a separate thread so that holding it busy does not affect the shared thread used by
        // the other tests.
        await _manager.StartThreadAsync(name);

        var hold = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        // Hold the thread busy
        var first = _manager.InvokeAsyncCoalesced<bool>(
            name, "key-a", TimeSpan.FromSeconds(1),
            async () => { await hold.Task; return true; });

        // key-b cannot join key-a, and the thread is occupied awaiting hold, so the second call is
        // expected to be rejected with TimeoutException.
        Assert.ThrowsAsync<TimeoutException>(async () => await _manager.InvokeAsyncCoalesced<bool>(
            name, "key-b", TimeSpan.FromSeconds(1), async () => true));

        // Releases the holder so first completes before TearDown disposes the manager.
        hold.TrySetResult(true);
        await first;
    }

    [Test]
    public async Task PostCoalesced_DropsDuplicates_LeaderRunsOnce()
    {
        await _manager.StartThreadAsync("post_coalesce");
        var runCount = 0;
        var block = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        // The leader blocks for up to 200 ms on block.Task, so the second post with the same key
        // arrives while the leader is still in flight.
        _manager.PostCoalesced("post_coalesce", "pkey", () => { Interlocked.Increment(ref runCount); block.Task.Wait(TimeSpan.FromMilliseconds(200)); });
        _manager.PostCoalesced("post_coalesce", "pkey", () => { Interlocked.Increment(ref runCount); });

        // release the leader
        block.TrySetResult(true);
        // Gives the released leader time to finish; a runCount of 1 means the duplicate post never
        // ran.
        await Task.Delay(50);

        Assert.That(runCount, Is.EqualTo(1));
    }
}
