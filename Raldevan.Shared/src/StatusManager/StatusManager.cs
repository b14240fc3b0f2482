/*
 * Tracks whether the user's session is active or suspended, raises StatusChanged, ResumingCapture
 * and debug events when that changes, and also answers connectivity and system-inventory queries.
 * A one-second loop runs on the ActiveWindowTrackerThread scheduler and does real work on every
 * tenth tick. That work first checks for a gap in unbiased time, then measures idle time either
 * from the last input seen by low-level hooks or from GetLastInputInfo, as a feature flag decides.
 * Session switch, session ending and power events feed the same InvokeSystemStateChange path,
 * which keeps _currentState and SuspendedTimeStamp in step. StopAsync, ShuttingDown, SessionEnding
 * and Dispose each set _isShuttingDown and detach the system events so that late events change
 * nothing.
 */
using Raldevan.Base;
using Raldevan.Base.Enums;
using Raldevan.Base.Events;
using Raldevan.Base.Extensions;
using Raldevan.Base.Helpers.Utilities;
using Raldevan.Base.Interfaces;
using Raldevan.Interfaces;
using Raldevan.Interop;
using Raldevan.Shared.Configuration.FeatureManager;
using Raldevan.Shared.LocalDatabase;
using Microsoft.Extensions.Hosting;
using Microsoft.VisualBasic.Devices;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Vanara.PInvoke;
using Windows.Networking.Connectivity;

namespace Raldevan.Shared.StatusManager;

/// <summary>
/// Serves both as IStatusManager and as a hosted service. StartAsync and InitializeAsync reach the
/// same guarded loop start, so calling both still leaves one loop running.
/// </summary>
public class StatusManager : IStatusManager, IHostedService, IDisposable
{
	/// <summary>
	/// Hook handles are static, so they are shared by all instances. Zero means no hook is
	/// installed, and both install and unhook check for it.
	/// </summary>
	private static nint _keyBoardHookId = IntPtr.Zero;
	private static nint _mouseHookId = IntPtr.Zero;
	private readonly ILogger _logger;
	private readonly Raldevan.Interop.IWin32Api _win32Api;
	private readonly IFeatureManager _featureManager;
	private readonly INotificationsManager _notificationsManager;
	private readonly ISystemTimeProvider _systemTimeProvider;
	private readonly IStaThreadManager _staThreadManager;
	private SystemState _currentState;
	private bool _lastInternetConnectedState;
	private CancellationTokenSource? _statusLoopCts;
	private Task? _statusLoopTask;
	private readonly SemaphoreSlim _statusInitSemaphore = new(1, 1);
	/// <summary>
	/// Counts one-second ticks. Events reset it to 0, so the next full status check comes about ten
	/// ticks after the latest event.
	/// </summary>
	private int _statusCounter;
	/// <summary>
	/// Static so the delegates handed to SetWindowsHookEx stay reachable while the hooks are
	/// installed. If they were collected, native code would call into a freed delegate.
	/// </summary>
	private static MouseAndKeyboardHookProc? _keyboardHookProc;
	private static MouseAndKeyboardHookProc? _mouseHookProc;
	/// <summary>
	/// The default reports no connection. So on Windows 11 the version-1 check reads as offline
	/// until SetupCheckForInternet supplies a callback.
	/// </summary>
	private CallbackInternetConnected _callbackInternetConnectedV1 = () => false;
	private string? _manufacturer;
	private bool _debugOffline;
	private int? _windowsBuildNumber;

	private const string UnKnown = "unknown";

	/// <summary>
	/// Reads the AgentIdleTime flag on every access, so a changed flag applies from the next
	/// checked tick.
	/// </summary>
	private double GapThresholdSeconds => _featureManager.GetFlag(FeatureCatalog.Timing.AgentIdleTime);
	/// <summary>
	/// These two baselines are seeded in the constructor, so the first gap check measures from
	/// construction.
	/// </summary>
	private DateTime _lastStatusTimerTickTimeUtc;
	private double _lastUnbiasedTimeSeconds;
	/// <summary>
	/// Volatile so a shutdown flag written on one thread is seen by event handlers running on
	/// another.
	/// </summary>
	private volatile bool _isShuttingDown;
	private bool _windowsVersionRetrieved;
	/// <summary>
	/// DateTime.MinValue means no start time is recorded. In hook mode this holds the time of the
	/// last counted input. Otherwise, while active, it holds the time of the last checked tick.
	/// </summary>
	protected DateTime SuspendedTimeStamp = DateTime.MinValue;

	public StatusManager(ILogger logger, IWin32Api win32Api, IFeatureManager featureManager,
		INotificationsManager notificationsManager, ISystemTimeProvider systemTimeProvider,
		IStaThreadManager staThreadManager)
	{
		_logger = logger;
		_win32Api = win32Api;
		_featureManager = featureManager;
		_notificationsManager = notificationsManager;
		_systemTimeProvider = systemTimeProvider;
		_staThreadManager = staThreadManager;
		// _manufacturer is still null here, so this runs the WMI query once and caches the result.
		_manufacturer = Manufacturer();

		_lastStatusTimerTickTimeUtc = _systemTimeProvider.GetUtcNow();
		_lastUnbiasedTimeSeconds = _systemTimeProvider.GetUnbiasedTimeSeconds();

		// These handlers stay attached until UnhookSystemEventsSafely or Dispose removes them.
		SystemEvents.PowerModeChanged += OnPowerModeChanged;
		SystemEvents.SessionEnding += SystemEvents_SessionEnding;
		SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
	}

	/// <summary>
	/// Each handle is zeroed after it is unhooked, so a repeat call does nothing. The finally block
	/// drops the delegates even when an unhook throws.
	/// </summary>
	private void UnhookKeyboardAndMouseHooks()
	{
		try
		{
			if (_keyBoardHookId != IntPtr.Zero)
			{
				_win32Api.UnhookWindowsHookEx(_keyBoardHookId);
				_keyBoardHookId = IntPtr.Zero;
			}

			if (_mouseHookId != IntPtr.Zero)
			{
				_win32Api.UnhookWindowsHookEx(_mouseHookId);
				_mouseHookId = IntPtr.Zero;
			}
		}
		catch (Exception ex)
		{
			_logger.Warn("Failed to unhook keyboard/mouse", ex);
		}
		finally
		{
			_keyboardHookProc = null;
			_mouseHookProc = null;
		}
	}

	/// <summary>
	/// Removing a handler that is not attached has no effect, so this may run more than once. Any
	/// exception is swallowed so shutdown can go on.
	/// </summary>
	private void UnhookSystemEventsSafely()
	{
		try
		{
			SystemEvents.PowerModeChanged -= OnPowerModeChanged;
			SystemEvents.SessionEnding -= SystemEvents_SessionEnding;
			SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;
		}
		catch
		{
		}
	}

	/// <summary>
	/// Installs the hooks only when the UseHooksForIdleCalculation flag is on. Each hook is
	/// installed only while its handle is zero, so repeat calls do not stack hooks.
	/// </summary>
	private void InitializeKeyboardAndMouseHooks()
	{
		if (!UseHooksForIdleCalculation)
		{
			return;
		}

		try
		{
			using var curProcess = Process.GetCurrentProcess();
			using var curModule = curProcess.MainModule;
			if (_keyBoardHookId == IntPtr.Zero)
			{
				// The delegate must be stored before SetKeyboardHook runs, because that method
				// passes this field to SetWindowsHookEx.
				_keyboardHookProc = KeyboardHookCallback;
				// MainModule can be null. Then the module name is null, the returned handle is
				// zero, and a later call will try again.
				_keyBoardHookId = SetKeyboardHook(curModule?.ModuleName);
			}

			if (_mouseHookId != IntPtr.Zero)
			{
				return;
			}

			_mouseHookProc = MouseHookCallback;
			_mouseHookId = SetMouseHook(curModule?.ModuleName);
		}
		catch (Exception ex)
		{
			_logger.Warn("Failed to hook keyboard and mouse events", ex);
		}
	}

	/// <summary>
	/// Returns zero for a blank module name or on failure. A thread id of 0 asks for a hook
	/// covering every thread on the desktop.
	/// </summary>
	private nint SetKeyboardHook(string? moduleName)
	{
		if (string.IsNullOrWhiteSpace(moduleName))
		{
			return IntPtr.Zero;
		}

		try
		{
			return _win32Api.SetWindowsHookEx(Win32ApiConstants.WH_KEYBOARD_LL,
				_keyboardHookProc,
				_win32Api.GetModuleHandle(moduleName), 0);
		}
		catch (Exception ex)
		{
			_logger.Warn("Failed to set keyboard hook", ex);
		}

		return IntPtr.Zero;
	}

	private nint KeyboardHookCallback(int nCode, nint wParam, nint lParam)
	{
		// A negative nCode must go straight to the next hook. Only key-down counts as activity,
		// and every other message is passed on without being counted.
		if (nCode < 0 || wParam != 0x100) // WM_KEYDOWN
		{
			return NextHook(_keyBoardHookId, nCode, wParam, lParam);
		}

		HookEventReceived();

		return NextHook(_keyBoardHookId, nCode, wParam, lParam);
	}

	/// <summary>
	/// Returns zero if CallNextHookEx throws, so no exception ever escapes into the native hook
	/// chain.
	/// </summary>
	private nint NextHook(nint hookId, int nCode, nint wParam, nint lParam)
	{
		try
		{
			return _win32Api.CallNextHookEx(hookId, nCode, wParam, lParam);
		}
		catch (Exception ex)
		{
			_logger.Warn("Failed to call CallNextHookEx", ex);
		}

		return IntPtr.Zero;
	}

	private nint SetMouseHook(string? moduleName)
	{
		if (string.IsNullOrWhiteSpace(moduleName))
		{
			return IntPtr.Zero;
		}

		try
		{
			return _win32Api.SetWindowsHookEx(Win32ApiConstants.WH_MOUSE_LL,
				_mouseHookProc,
				_win32Api.GetModuleHandle(moduleName), 0);
		}
		catch (Exception ex)
		{
			_logger.Warn("Failed to set mouse hook", ex);
		}

		return IntPtr.Zero;
	}

	private nint MouseHookCallback(int nCode, nint wParam, nint lParam)
	{
		// Only mouse movement counts as activity. Any other mouse message, such as a button press,
		// is passed on without being counted.
		if (nCode < 0 || wParam != 0x200) // WM_MOUSEMOVE
		{
			return NextHook(_mouseHookId, nCode, wParam, lParam);
		}

		HookEventReceived();

		return NextHook(_mouseHookId, nCode, wParam, lParam);
	}

	/// <summary>
	/// Stores the input time through SetSuspendedTimeStamp, which may first report an overdue idle
	/// span. If the state is not already Active, it switches to Active and then raises
	/// ResumingCapture.
	/// </summary>
	private void HookEventReceived()
	{
		SetSuspendedTimeStamp(_systemTimeProvider.GetUtcNow());
		if (_currentState == SystemState.Active)
		{
			return;
		}

		InvokeSystemStateChange("KeyboardHookCallback - Active", SystemState.Active);
		ResumingCapture?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// These flags are read on every access, so changing a feature flag takes effect without a
	/// restart.
	/// </summary>
	private double AgentIdleTime => _featureManager.GetFlag(FeatureCatalog.Timing.AgentIdleTime);
	private bool AllowDebugWindow => _featureManager.GetFlag(FeatureCatalog.Feature.AllowDebugWindow);
	private bool UseHooksForIdleCalculation => _featureManager.GetFlag(FeatureCatalog.Feature.UseHooksForIdleCalculation);
	private bool GapDetectionEnabled => _featureManager.GetFlag(FeatureCatalog.Feature.GapDetectionEnabled);
	private int InternetConnectionCheckVersion => _featureManager.GetFlag(FeatureCatalog.Feature.InternetConnectionCheckVersion);

	private async Task InitializeStatusTimerAsync()
	{
		// The semaphore serialises concurrent start calls, so two callers cannot both see no loop
		// and start two.
		await _statusInitSemaphore.WaitAsync().ConfigureAwait(false);
		try
		{
			var existingLoopTask = _statusLoopTask;
			if (existingLoopTask != null && !existingLoopTask.IsCompleted)
			{
				return;
			}

			if (!_staThreadManager.IsThreadAlive<ActiveWindowTrackerThread>())
			{
				// The loop is scheduled on this thread's scheduler, so the thread must be running
				// first. ProcessStatusTick asserts that it runs on an STA thread.
				await _staThreadManager.StartThreadAsync<ActiveWindowTrackerThread>().ConfigureAwait(false);
			}

			var scheduler = _staThreadManager.GetTaskScheduler<ActiveWindowTrackerThread>();
			CancellationTokenSource? localCts = null;
			try
			{
				localCts = new CancellationTokenSource();
				// StartNew with an async lambda returns a Task<Task>. Unwrap yields the task for
				// the whole loop, so StopAsync and Dispose wait for the loop to end and not just
				// for its first await.
				var loopTask = Task.Factory.StartNew(async () =>
				{
					await StatusLoopAsync(localCts.Token);
				}, localCts.Token, TaskCreationOptions.DenyChildAttach, scheduler).Unwrap();

				// The fields are assigned only after StartNew succeeds. A failure therefore leaves
				// them null and never pointing at a disposed source.
				_statusLoopCts = localCts;
				_statusLoopTask = loopTask;
			}
			catch
			{
				try
				{
					localCts?.Cancel();
				}
				catch
				{
				}
				finally
				{
					localCts?.Dispose();
				}

				_statusLoopCts = null;
				_statusLoopTask = null;
				// The outer catch below catches this rethrow and logs it, so callers always see a
				// completed task.
				throw;
			}
		}
		catch (Exception ex)
		{
			_logger.Warn("Failed to initialize status timer", ex);
		}
		finally
		{
			_statusInitSemaphore.Release();
		}
	}

	public async Task InitializeAsync()
	{
		await InitializeStatusTimerAsync().ConfigureAwait(false);
	}

	public Task StartAsync(CancellationToken cancellationToken)
	{
		return InitializeStatusTimerAsync();
	}

	/// <summary>
	/// Detaches system events before cancelling, so no handler changes state while the loop winds
	/// down. The host's token limits how long the wait can take.
	/// </summary>
	public async Task StopAsync(CancellationToken cancellationToken)
	{
		_isShuttingDown = true;
		UnhookSystemEventsSafely();
		try
		{
			_statusLoopCts?.Cancel();
			if (_statusLoopTask != null)
			{
				try
				{
					// OperationCanceledException comes either from the host token ending the wait
					// or from a loop task cancelled before it started. The loop itself exits
					// normally when its Delay is cancelled.
					await _statusLoopTask.WaitAsync(cancellationToken).ConfigureAwait(false);
				}
				catch (OperationCanceledException)
				{
					// expected
				}
			}
		}
		finally
		{
			// Runs even when the wait gave up, so the next start begins from empty fields.
			_statusLoopCts?.Dispose();
			_statusLoopCts = null;
			_statusLoopTask = null;
		}
	}

	/// <summary>
	/// Ticks are spaced one second apart plus the time each tick takes. The await keeps its
	/// captured context, so ticks resume on the scheduler the loop started on.
	/// </summary>
	private async Task StatusLoopAsync(CancellationToken cancellationToken)
	{
		var period = TimeSpan.FromSeconds(1);

		while (!cancellationToken.IsCancellationRequested)
		{
			try
			{
				await Task.Delay(period, cancellationToken);
			}
			catch (TaskCanceledException)
			{
				break;
			}

			try
			{
				ProcessStatusTick();
			}
			catch (Exception ex)
			{
				// A failing tick is logged and the loop goes on, so one bad tick does not stop
				// idle tracking.
				_logger.Warn("Exception in status loop tick", ex);
			}
		}
	}

	private void SetSuspendedTimeStamp(DateTime timeStamp)
	{
		// An older recorded time already past AgentIdleTime means an idle span went unreported.
		// With AgentIdleTime 300, a stored 10:00:00 and now 10:06:00, the stored time plus 300 s
		// is 10:05:00, which is earlier than now. The method then reports Suspended at 09:55:00,
		// which is the stored time minus 300 s, and asks for Active. Passing MinValue skips this
		// check.
		if (timeStamp != DateTime.MinValue && SuspendedTimeStamp != DateTime.MinValue && SuspendedTimeStamp.Add(TimeSpan.FromSeconds(AgentIdleTime)) < _systemTimeProvider.GetUtcNow())
		{
			var correctedTimeStamp = SuspendedTimeStamp.AddSeconds(-AgentIdleTime);
			_logger.Debug("Suspend timestamp was outside of idle time", data: new { correctedTimeStamp });
			StatusChanged?.Invoke(this, new StatusEventArgs(SystemState.Suspended, correctedTimeStamp));
			InvokeSystemStateChange("Idle timer - Active", SystemState.Active);
		}

		// If the Active change above left Suspended, its nested reset wrote MinValue first. This
		// assignment then replaces it with the new value.
		SuspendedTimeStamp = timeStamp;
		OnIdleTimeMessage?.Invoke(this, new DebugIdleTimerEventArgs(SuspendedTimeStamp, _currentState));
	}

	/// <summary>
	/// Caches the first non-empty manufacturer from Win32_ComputerSystem, lowercased. If none is
	/// found or the query throws, the failure text is cached instead; since it is not blank, later
	/// calls return it without querying again.
	/// </summary>
	public string Manufacturer()
	{
		if (!string.IsNullOrWhiteSpace(_manufacturer))
		{
			return _manufacturer;
		}

		try
		{
			using var searcher = new ManagementObjectSearcher("Select * from Win32_ComputerSystem");
			using var collection = searcher.Get();
			foreach (var managementObject in collection)
			{
				var manufacturer = managementObject["Manufacturer"].ToString()?.ToLower();
				if (string.IsNullOrEmpty(manufacturer))
				{
					continue;
				}

				_manufacturer = manufacturer;
				return _manufacturer;
			}
		}
		catch (Exception ex)
		{
			_logger.Warn("failed to get the system manufacturer", ex);
		}

		_manufacturer = "failed to get the system manufacturer";

		return _manufacturer;
	}

	/// <summary>
	/// Acts only on every tenth one-second tick, so about every ten seconds. Gap detection runs
	/// first, so any corrected suspend time is in place before idle time is measured.
	/// </summary>
	private void ProcessStatusTick()
	{
		_logger.IsStaAssert();

		_statusCounter++;
		if (_statusCounter < 10)
		{
			return;
		}

		_statusCounter = 0;

		var nowUtc = _systemTimeProvider.GetUtcNow();

		bool suspended = HandleSystemGapDetection(nowUtc);

		if (UseHooksForIdleCalculation)
		{
			// MinValue means no input has been recorded since the last reset, so idle time cannot
			// be measured yet. The next hook event sets it.
			if (SuspendedTimeStamp == DateTime.MinValue)
			{
				return;
			}

			if (_currentState != SystemState.Suspended)
			{
				// For example, with AgentIdleTime 300, last input at 10:00:00 and a tick at
				// 10:05:05, 305 s exceeds 300. Timeout is announced and the state moves to
				// Suspended. The tray updates only on this change, because Suspended is skipped
				// next time.
				if ((nowUtc - SuspendedTimeStamp).TotalSeconds > AgentIdleTime)
				{
					InvokeSystemStateChange("Idle time exceeded - TimeOut", SystemState.Timeout); // inform those interested, but they won't take any action until system is back in the Suspended state
					InvokeSystemStateChange("Idle time exceeded - Suspended", SystemState.Suspended);

					_notificationsManager.UpdateTrayState(NotificationIconTypes.Suspended, $"{Application.ProductName} is idle");
				}
			}
		}
		else
		{
			if (_currentState == SystemState.Active && !suspended)
			{
				// While active and with no gap, the timestamp follows the latest checked tick.
				// When suspension begins it therefore reflects recent activity.
				SetSuspendedTimeStamp(nowUtc);
			}

			try
			{
				var lastInputInfo = new Win32ApiConstants.LASTINPUTINFO { cbSize = Win32ApiConstants.LASTINPUTINFO.SizeOf, dwTime = 0 };
				if (_win32Api.GetLastInputInfo(ref lastInputInfo))
				{
					var idleTime = new TimeSpan(0);
					// Both values are 32-bit millisecond tick counts, and under C#'s default
					// unchecked arithmetic the subtraction stays right across a counter wrap. For
					// example, 1,000,000 minus 700,000 gives 300,000 ms, or 300 s. That is not
					// above an AgentIdleTime of 300, so the state stays Active. A result that is
					// not positive counts as no idle time.
					var tickOffset = Environment.TickCount - (int)lastInputInfo.dwTime;
					if (tickOffset > 0)
					{
						idleTime = new TimeSpan(0, 0, 0, 0, tickOffset);
					}

					if (idleTime.TotalSeconds > AgentIdleTime)
					{
						if (_currentState != SystemState.Suspended)
						{
							InvokeSystemStateChange("Idle time exceeded - TimeOut", SystemState.Timeout); // inform those interested, but they won't take any action until system is back in the Suspended state
							InvokeSystemStateChange("Idle time exceeded - Suspended", SystemState.Suspended);
						}

						// Unlike hook mode, the tray is updated on every checked tick for as long
						// as idle time stays above the limit.
						_notificationsManager.UpdateTrayState(NotificationIconTypes.Suspended, $"{Application.ProductName} is idle");
					}
					else
					{
						// Asking for the current state again is a no-op, so this has effect only
						// when leaving Suspended.
						InvokeSystemStateChange("Idle timer - Active", SystemState.Active); // inform those interested
					}
				}
				else
				{
					_logger.Debug("_win32Api.GetLastInputInfo failed");
				}
			}
			catch (Exception e)
			{
				_logger.Warn("IdleTimer - Failed to get GetLastInputInfo", e);
			}
		}
	}

	/// <summary>
	/// Compares unbiased seconds between checked ticks, which are normally about ten apart. For
	/// example, with a threshold of 300, a last value of 5000 and a current one of 5400, the
	/// 400-second delta counts as a gap. While the flag is off, the unbiased baseline is not
	/// refreshed, so the first check after it is enabled measures from the last refresh.
	/// </summary>
	private bool HandleSystemGapDetection(DateTime nowUtc)
	{
		var suspendedDueToGap = false;
		if (GapDetectionEnabled)
		{
			var currentUnbiased = _systemTimeProvider.GetUnbiasedTimeSeconds();
			var unbiasedDelta = currentUnbiased - _lastUnbiasedTimeSeconds;

			if (unbiasedDelta > GapThresholdSeconds)
			{
				_logger.Debug($"System suspend gap detected. UnbiasedDelta: {unbiasedDelta:F2}s. Period: {_lastStatusTimerTickTimeUtc:O} to {nowUtc:O}",
					data: new { _lastStatusTimerTickTimeUtc, nowUtc, unbiasedDelta });
				_logger.LogDebugInfo($"Detected a pause in activity, marking as suspended state.", new { _lastStatusTimerTickTimeUtc, nowUtc, unbiasedDelta });

				// We set the timestamp to the last time we processed a tick, so we don't overreport the duration of the suspend.
				SetSuspendedTimeStamp(_lastStatusTimerTickTimeUtc);

				suspendedDueToGap = true;
			}

			_lastUnbiasedTimeSeconds = currentUnbiased;
		}

		// Updated on every call, so the next gap is measured back to this tick's time.
		_lastStatusTimerTickTimeUtc = nowUtc;
		return suspendedDueToGap;
	}

	/// <summary>
	/// Requesting the current state does nothing. Timeout is only announced, with
	/// SuspendedDateTime, and this method never stores it. Any other request acts on the state
	/// being left, and then the requested state is stored.
	/// </summary>
	private void InvokeSystemStateChange(string message, SystemState newSystemState)
	{
		if (_currentState == newSystemState)
		{
			return;
		}

		var debugInfo = $"InvokeSystemStateChange: message={message}, newState={newSystemState}, oldState={_currentState}";
		_logger.Debug(debugInfo);
		_logger.LogDebugInfo(debugInfo);

		switch (newSystemState)
		{
			case SystemState.Timeout:
				{
					StatusChanged?.Invoke(this, new StatusEventArgs(SystemState.Timeout, SuspendedDateTime));
					return;
				}
			default:
				{
					switch (_currentState)
					{
						case SystemState.Active:
							{
								// Stamps the current time and marks Suspended. The assignment at
								// the end then stores whatever state was requested.
								SaveSuspendedTimeStamp(nameof(InvokeSystemStateChange) + " - " + $"{nameof(_currentState)} == {nameof(SystemState)}.{nameof(SystemState.Active)}");
								break;
							}
						case SystemState.Suspended:
							{
								_statusCounter = 0;
								_logger.Debug($"StatusChange : old: {_currentState} new: {newSystemState} message:{message}",
									data: new { suspendedTimeStamp = SuspendedTimeStamp.ToString("hh:mm:ss:fff"), suspendedDateTime = SuspendedDateTime.ToLocalTime() });

								// The event carries the state being left, Suspended, and the time
								// it began, so listeners can close off that span before the reset.
								StatusChanged?.Invoke(this, new StatusEventArgs(_currentState, SuspendedTimeStamp));
								ResetSuspendedTimeStamp(nameof(InvokeSystemStateChange) + " - " + $"{nameof(_currentState)} == {nameof(SystemState)}.{nameof(SystemState.Suspended)}");
								break;
							}
						case SystemState.Timeout:
							break;
						default:
							_logger.Warn(
								"Unexpected system state encountered in InvokeSystemStateChange; continuing without throwing",
								new ArgumentOutOfRangeException(
									$"current={_currentState}, newState={newSystemState}, message={message}"));
							break;
					}

					break;
				}
		}

		_currentState = newSystemState;
	}

	/// <summary>
	/// While already suspended, it keeps the original start time. SetSuspendedTimeStamp raises
	/// OnIdleTimeMessage with the prior state, and the second raise here reports Suspended.
	/// </summary>
	private void SaveSuspendedTimeStamp(string caller)
	{
		if (_currentState == SystemState.Suspended)
		{
			_logger.Debug("SaveSuspendedTimeStamp NOT changed, we are suspended");
			return;
		}

		_statusCounter = 0;
		SetSuspendedTimeStamp(_systemTimeProvider.GetUtcNow());
		_currentState = SystemState.Suspended;
		OnIdleTimeMessage?.Invoke(this, new DebugIdleTimerEventArgs(SuspendedTimeStamp, _currentState));
		_logger.Debug("SaveSuspendedTimeStamp stack: " + caller, data: new { suspendedTimeStamp = SuspendedTimeStamp.ToString("hh:mm:ss:fff"), suspendedDateTime = SuspendedDateTime.ToLocalTime() });
	}

	/// <summary>
	/// Clearing with MinValue skips the overdue check. ResumingCapture fires only when leaving
	/// Suspended or Timeout, and only while the user has not paused capture.
	/// </summary>
	private void ResetSuspendedTimeStamp(string caller)
	{
		_statusCounter = 0;
		SetSuspendedTimeStamp(DateTime.MinValue);
		var wasSuspended = _currentState == SystemState.Suspended || _currentState == SystemState.Timeout;
		_currentState = SystemState.Active;
		if (wasSuspended && !CapturePausedByUser)
		{
			ResumingCapture?.Invoke(this, EventArgs.Empty);
		}

		_logger.Debug("ResetSuspendedTimeStamp stack: " + caller, data: new { suspendedTimeStamp = SuspendedTimeStamp.ToString("hh:mm:ss:fff"), suspendedDateTime = SuspendedDateTime.ToLocalTime() });
	}

	private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
	{
		// Events that arrive during shutdown or unload are dropped, so state cannot change after
		// ShuttingDown, SessionEnding, StopAsync or Dispose.
		if (_isShuttingDown || Environment.HasShutdownStarted || AppDomain.CurrentDomain.IsFinalizingForUnload())
		{
			_logger.Debug("SystemEvents_SessionSwitch - skipping event processing due to shutdown or finalization");
			return;
		}

		_statusCounter = 0;
		switch (e.Reason)
		{
			case SessionSwitchReason.SessionUnlock:
			case SessionSwitchReason.SessionLogon:
				{
					// Coming from Suspended, this reports the suspended span and resets the
					// timestamp.
					InvokeSystemStateChange($"SystemEvents_SessionSwitch - {e.Reason}", SystemState.Active);
					break;
				}
			case SessionSwitchReason.SessionLogoff:
			case SessionSwitchReason.SessionLock:
				{
					// SaveSuspendedTimeStamp already sets Suspended, so the following call is a
					// no-op unless the state had been something else. Any other switch reason only
					// resets the tick counter.
					SaveSuspendedTimeStamp($"SystemEvents_SessionSwitch - {e.Reason} ");
					InvokeSystemStateChange($"SystemEvents_SessionSwitch - {e.Reason}", SystemState.Suspended);
					break;
				}
		}
	}

	private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
	{
		if (_isShuttingDown || Environment.HasShutdownStarted || AppDomain.CurrentDomain.IsFinalizingForUnload())
		{
			_logger.Debug("SystemEvents_SessionEnding - skipping event processing due to shutdown or finalization");
			return;
		}

		_statusCounter = 0;
		switch (e.Reason)
		{
			case SessionEndReasons.Logoff:
			case SessionEndReasons.SystemShutdown:
				{
					// Only logoff and system shutdown suspend. Other end reasons just reset the
					// tick counter.
					SaveSuspendedTimeStamp($"SystemEvents_SessionEnding - {e.Reason}");
					InvokeSystemStateChange($"SystemEvents_SessionEnding - {e.Reason}", SystemState.Suspended);
					break;
				}
		}
	}

	private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
	{
		if (_isShuttingDown || Environment.HasShutdownStarted || AppDomain.CurrentDomain.IsFinalizingForUnload())
		{
			_logger.Debug("OnPowerModeChanged - skipping event processing due to shutdown or finalization");
			return;
		}

		_statusCounter = 0;
		switch (e.Mode)
		{
			// Other power modes, such as a status change, only reset the tick counter.
			case PowerModes.Resume:
				{
					InvokeSystemStateChange($"OnPowerModeChanged - {e.Mode}", SystemState.Active);
					break;
				}
			case PowerModes.Suspend:
				{
					SaveSuspendedTimeStamp($"OnPowerModeChanged - {e.Mode}");
					InvokeSystemStateChange($"OnPowerModeChanged - {e.Mode}", SystemState.Suspended);
					break;
				}
		}
	}

	#region Say Hello

	public event EventHandler<DebugMessageEventArgs>? OnDebugMessage;
	public event EventHandler<DebugCurrentSessionEventArgs>? OnCurrentSessionMessage;
	public event EventHandler? ResumingCapture;
	public event EventHandler<DebugIdleTimerEventArgs>? OnIdleTimeMessage;
	public event EventHandler<StatusEventArgs>? StatusChanged;

	public IRaldevanEnvironment RaldevanEnvironment { get; set; } = null!;

	public bool CapturePausedByUser { get; set; }

	/// <summary>
	/// Falls back to the current UTC time when no start is recorded, so events and logs always
	/// carry a real time.
	/// </summary>
	public DateTime SuspendedDateTime => SuspendedTimeStamp == DateTime.MinValue ? DateTime.UtcNow : SuspendedTimeStamp;

	/// <summary>
	/// Returns true only when the network is available and an up, non-tunnel, non-loopback
	/// interface has both received and sent IPv4 bytes. These counters are totals, so past traffic
	/// counts. An interface whose statistics throw counts as having no traffic.
	/// </summary>
	private bool InternetActive()
	{
		try
		{
			if (!NetworkInterface.GetIsNetworkAvailable())
			{
				return false;
			}

			var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

			// Look for an "up" interface that has non-zero byte counters (receiving AND sending data) - bit more convincing that we have an active connection
			return networkInterfaces
				.Where(face => face.OperationalStatus == OperationalStatus.Up
							   && face.NetworkInterfaceType != NetworkInterfaceType.Tunnel
							   && face.NetworkInterfaceType != NetworkInterfaceType.Loopback)
				.Select(face =>
				{
					try
					{
						var stats = face.GetIPv4Statistics();
						return stats != null && stats.BytesReceived > 0 && stats.BytesSent > 0;
					}
					catch (NetworkInformationException)
					{
						return false;
					}
				})
				.Any(hasTraffic => hasTraffic);
		}
		catch (Exception e)
		{
			_logger.Error("Failed to check internet connection v2", e);
		}

		return false;
	}

	/// <summary>
	/// Uses WinRT connection profiles. It returns true if any profile, or the designated internet
	/// profile, reports internet access, and false on any exception.
	/// </summary>
	private bool IsConnected
	{
		get
		{
			try
			{
				// Retrieve a list of all network connection profiles
				IReadOnlyList<ConnectionProfile> profiles = NetworkInformation.GetConnectionProfiles();

				// Get the internet connection profile
				ConnectionProfile? internetProfile = NetworkInformation.GetInternetConnectionProfile();

				// Check if there is any profile with an active internet connection
				return profiles.Any(s => s.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.InternetAccess)
				       || internetProfile != null && internetProfile.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.InternetAccess;
			}
			catch (Exception e)
			{
				_logger.Error("Failed to check internet connection IsConnected", e);
			}

			return false;
		}
	}

	/// <summary>
	/// Returns on the first connected network with IPv4 or IPv6 internet connectivity. The finally
	/// blocks release every COM reference even on that early return. A throw from GetConnectivity
	/// ends the whole check with false.
	/// </summary>
	private bool IsInternetConnectedV1Windows10
	{
		get
		{
			Vanara.PInvoke.NetListMgr.INetworkListManager? networkListManager = null;

			try
			{
				networkListManager = new Vanara.PInvoke.NetListMgr.NetworkListManager();
				var networkEnumerator = networkListManager.GetNetworks(Vanara.PInvoke.NetListMgr.NLM_ENUM_NETWORK.NLM_ENUM_NETWORK_CONNECTED);
				foreach (var network in networkEnumerator)
				{
					if (network is Vanara.PInvoke.NetListMgr.INetwork ntwSet)
					{
						try
						{
							var connectivity = ntwSet.GetConnectivity();

							var isConnectedToIpV4 = (connectivity & Vanara.PInvoke.NetListMgr.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_INTERNET) != 0;
							var isConnectedToIpV6 = (connectivity & Vanara.PInvoke.NetListMgr.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_INTERNET) != 0;

							var internetConnected = isConnectedToIpV4 | isConnectedToIpV6;

							if (internetConnected)
							{
								return true;
							}
						}
						finally
						{
							Win32Api.SafeRelease(ref ntwSet);
						}
					}
				}
			}
			catch (Exception e)
			{
				_logger.Error("Failed to check internet connection IsInternetConnectedV2", e);
			}
			finally
			{
				if (networkListManager != null)
				{
					Win32Api.SafeRelease(ref networkListManager);
				}
			}

			return false;
		}
	}

	/// <summary>
	/// Uses the supplied callback on build 22000 or later, and the network list check otherwise.
	/// </summary>
	private bool IsInternetConnectedV1 => IsWindows11 ? _callbackInternetConnectedV1() : IsInternetConnectedV1Windows10;

	private bool IsInternetConnectedV2 => InternetActive() || IsConnected;

	/// <summary>
	/// Works like the version-1 network list check, except that a network whose connectivity cannot
	/// be read is logged and skipped. The inner finally still releases it on continue.
	/// </summary>
	private bool IsInternetConnectedV3()
	{
		Vanara.PInvoke.NetListMgr.INetworkListManager? networkListManager = null;

		try
		{
			networkListManager = new Vanara.PInvoke.NetListMgr.NetworkListManager();
			var networkEnumerator = networkListManager.GetNetworks(Vanara.PInvoke.NetListMgr.NLM_ENUM_NETWORK.NLM_ENUM_NETWORK_CONNECTED);
			foreach (var network in networkEnumerator)
			{
				if (network is Vanara.PInvoke.NetListMgr.INetwork ntwSet)
				{
					try
					{
						Vanara.PInvoke.NetListMgr.NLM_CONNECTIVITY connectivity;
						try
						{
							connectivity = ntwSet.GetConnectivity();
						}
						catch (Exception exception)
						{
							_logger.Warn("Error getting network connectivity", exception);
							continue;
						}

						var isConnectedToIpV4 = (connectivity & Vanara.PInvoke.NetListMgr.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_INTERNET) != 0;
						var isConnectedToIpV6 = (connectivity & Vanara.PInvoke.NetListMgr.NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV6_INTERNET) != 0;

						var internetConnected = isConnectedToIpV4 | isConnectedToIpV6;

						if (internetConnected)
						{
							return true;
						}
					}
					finally
					{
						Win32Api.SafeRelease(ref ntwSet);
					}
				}
			}
		}
		catch (Exception e)
		{
			_logger.Error("Failed to check internet connection (V3)", e);
		}
		finally
		{
			if (networkListManager != null)
			{
				Win32Api.SafeRelease(ref networkListManager);
			}
		}

		return false;
	}

	public bool IsInternetConnected()
	{
		// Because of short-circuiting, no network probe runs at all while the debug offline switch
		// is on.
		bool isInternetConnected;
		try
		{
			// 2 uses interface statistics and WinRT profiles, 3 and 4 use NetworkListManager, and
			// any other value uses the V1 path.
			// The debug console's offline switch overrides every check.
			isInternetConnected = !_debugOffline && InternetConnectionCheckVersion switch
			{
				2 => IsInternetConnectedV2,
				3 or 4 => IsInternetConnectedV3(),
				_ => IsInternetConnectedV1
			};
		}
		catch
		{
			// A failed check returns false without touching the last-known state, so it is not
			// logged as a change.
			return false;
		}

		// Only changes are logged. The last state starts false, so the first successful check is
		// logged as connected.
		if (isInternetConnected != _lastInternetConnectedState)
		{
			if (isInternetConnected)
			{
				_logger.Debug("Internet connected, restoring connection", data: new { suspendedTimeStamp = SuspendedTimeStamp.ToString("hh:mm:ss:fff") });
				_logger.LogDebugInfo("Internet connected");
			}
			else
			{
				_logger.Debug("Internet NOT connected", data: new { suspendedTimeStamp = SuspendedTimeStamp.ToString("hh:mm:ss:fff") });
				_logger.LogDebugInfo("Internet NOT connected");
			}

			_lastInternetConnectedState = isInternetConnected;
		}

		return isInternetConnected;
	}

	/// <summary>
	/// The same check as IsInternetConnected, run off the caller's thread.
	/// </summary>
	public Task<bool> ForceCheckConnectivityAsync() => Task.Run(IsInternetConnected);

	/// <summary>
	/// Timeout is included even though InvokeSystemStateChange never stores it.
	/// </summary>
	public bool ShouldSuspendCapture() => (_currentState == SystemState.Suspended) || (_currentState == SystemState.Timeout);

	/// <summary>
	/// Only resets the counter. Becoming active again relies on input or the next idle check.
	/// </summary>
	public void OpenedLid()
	{
		_statusCounter = 0;
		_logger.Debug("Lid is open");
	}

	public void ClosedLid()
	{
		_statusCounter = 0;
		// In hook mode this makes idle time count from the lid closing. It may first report an
		// idle span that was already overdue.
		SetSuspendedTimeStamp(_systemTimeProvider.GetUtcNow());
		_logger.Debug("Lid is closed");
	}

	/// <summary>
	/// Events are detached first, then the state moves to Suspended. From Active this records the
	/// current time as the suspend start.
	/// </summary>
	public void ShuttingDown()
	{
		_isShuttingDown = true;
		UnhookSystemEventsSafely();
		InvokeSystemStateChange("Application Shutting down", SystemState.Suspended);
	}

	public void SessionEnding()
	{
		_isShuttingDown = true;
		UnhookSystemEventsSafely();
		// Marks Suspended with the current time, unless the state is already suspended.
		SaveSuspendedTimeStamp("SessionEnding");
	}

	public void SendDebugMessage(string message, bool isMemCache, object? obj = null)
	{
		// Debug events are raised only while the AllowDebugWindow flag is on.
		if (!AllowDebugWindow)
		{
			return;
		}

		OnDebugMessage?.Invoke(this, new DebugMessageEventArgs(message, isMemCache, obj));
	}

	public void SetCurrentSession(ISessionItem session)
	{
		if (!AllowDebugWindow)
		{
			return;
		}

		OnCurrentSessionMessage?.Invoke(this, new DebugCurrentSessionEventArgs(session));
	}

	/// <summary>
	/// This is the only path that installs the input hooks, so hook-based idle tracking starts only
	/// after login.
	/// </summary>
	public void AfterLoggedIn()
	{
		InitializeKeyboardAndMouseHooks();
	}

	public void Dispose()
	{
		_isShuttingDown = true;
		UnhookSystemEventsSafely();
		try
		{
			_statusLoopCts?.Cancel();
			// Waits at most one second, synchronously, and any failure is ignored. Start no loop
			// after Dispose, because the semaphore it disposes guards every start.
			_statusLoopTask?.Wait(TimeSpan.FromSeconds(1));
		}
		catch
		{
			// ignore
		}
		finally
		{
			_statusLoopCts?.Dispose();
			_statusLoopCts = null;
			_statusLoopTask = null;

			SystemEvents.PowerModeChanged -= OnPowerModeChanged;
			SystemEvents.SessionEnding -= SystemEvents_SessionEnding;
			SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;
			_statusInitSemaphore.Dispose();

			UnhookKeyboardAndMouseHooks();
		}
	}

	public void SetupCheckForInternet(CallbackInternetConnected callbackInternetConnected)
	{
		// Replaces the default callback that always reports offline. The version-1 check uses it
		// on Windows 11 builds.
		_callbackInternetConnectedV1 = callbackInternetConnected;
	}

	private bool IsWindows11
	{
		get
		{
			// Reads the registry on first use and again after a failed read. If CurrentBuild does
			// not parse, the build stays null, so the result is false and no retry follows.
			if (!_windowsVersionRetrieved)
			{
				WindowsVersion(); // populate the build number
			}

			return _windowsBuildNumber is { } build && build >= 22000;
		}
	}

	#endregion Say Hello

	/// <summary>
	/// Builds "ProductName CurrentVersion DisplayVersion (Build N)", with "unknown" for each
	/// missing value. If the key is missing or the read throws, it returns "unknown" and the
	/// retrieved flag stays false.
	/// </summary>
	public string WindowsVersion()
	{
		var windowsVersion = UnKnown;
		try
		{
			using var reg = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
			if (reg != null)
			{
				var productName = reg.GetValue("ProductName")?.ToString() ?? UnKnown;
				var releaseId = reg.GetValue("CurrentVersion")?.ToString() ?? UnKnown;
				var displayVersion = reg.GetValue("DisplayVersion")?.ToString() ?? UnKnown;
				var currentBuild = reg.GetValue("CurrentBuild")?.ToString() ?? UnKnown;

				if (int.TryParse(currentBuild, out var build))
				{
					_windowsBuildNumber = build;
				}

				windowsVersion = $"{productName} {releaseId} {displayVersion} (Build {currentBuild})";

				_windowsVersionRetrieved = true;
			}
		}
		catch (Exception)
		{
			_windowsVersionRetrieved = false;
		}

		return windowsVersion;
	}

	/// <summary>
	/// Each version reader below returns "unknown" when its registry key or value is missing or the
	/// read throws.
	/// </summary>
	public string InternetExplorerVersion()
	{
		var ieVersion = UnKnown;
		try
		{
			using var reg = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Internet Explorer");
			var version = reg?.GetValue("version")
				?.ToString();
			if (version != null)
			{
				ieVersion = version;
			}
		}
		catch (Exception)
		{
			// ignored
		}

		return ieVersion;
	}

	public string EdgeVersion()
	{
		var version = UnKnown;
		try
		{
			using var reg = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Edge\\BLBeacon");
			var versionEdge = reg?.GetValue("version")
				?.ToString();
			if (versionEdge != null)
			{
				version = versionEdge;
			}
		}
		catch (Exception)
		{
			// ignored
		}

		return version;
	}

	public string ChromeVersion()
	{
		var version = UnKnown;
		try
		{
			using var reg = Registry.CurrentUser.OpenSubKey("Software\\Google\\Chrome\\BLBeacon");
			var versionChrome = reg?.GetValue("version")
				?.ToString();
			if (versionChrome != null)
			{
				version = versionChrome;
			}
		}
		catch (Exception)
		{
			// ignored
		}

		return version;
	}

	public string FirefoxVersion()
	{
		var version = UnKnown;
		try
		{
			using var reg = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Mozilla\\Mozilla Firefox");
			version = reg?.GetValue("CurrentVersion")
				?.ToString() ?? UnKnown;
		}
		catch (Exception)
		{
			// ignored
		}

		return version;
	}

	/// <summary>
	/// Reads the executable path from the App Paths key's default value and returns that file's
	/// version. It returns "access issue" when the file has no FileVersion, and "not found" on any
	/// other failure.
	/// </summary>
	public string OutlookVersion()
	{
		try
		{
			using var reg = Registry.LocalMachine.OpenSubKey(
				"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\OUTLOOK.EXE");
			var path = reg?.GetValue("")
				?.ToString();
			if (path != null)
			{
				var info = FileVersionInfo.GetVersionInfo(path);
				return info.FileVersion ?? "access issue";
			}
		}
		catch (Exception)
		{
			// ignored
		}

		return "not found";
	}

	public string GetTotalMemory()
	{
		try
		{
			var computerInfo = new ComputerInfo();
			// Integer division truncates, so for example 17,000,000,000 bytes is reported as 15
			// GB.
			return $"{computerInfo.TotalPhysicalMemory / 1073741824ul} GB";
		}
		catch (Exception)
		{
			// ignored
		}

		return "Failed to get Total System Memory";
	}

	public string GetCpuInformation()
	{
		try
		{
			using var reg = Registry.LocalMachine.OpenSubKey("Hardware\\Description\\System\\CentralProcessor\\0",
				RegistryKeyPermissionCheck.ReadSubTree);
			if (reg?.GetValue("ProcessorNameString") != null)
			{
				// The fallback text appears only if the value disappears between the two reads.
				return reg.GetValue("ProcessorNameString")
					?.ToString() ?? "no permission to read cpu information";
			}
		}
		catch (Exception)
		{
			// ignored
		}

		return "Failed to get Cpu Information";
	}

	public object GetAntivirusProducts()
	{
		var sw = Stopwatch.StartNew();
		try
		{
			var list = new List<object>();
			// Returns an anonymous object with the elapsed milliseconds and the products found. If
			// anything throws, including a productState that is not numeric, it returns only the
			// elapsed time and the error message.
			using var searcher = new ManagementObjectSearcher("root\\SecurityCenter2", "SELECT displayName, productState FROM AntiVirusProduct");
			foreach (var mgObject in searcher.Get())
			{
				// A missing productState is read as 0, which gives definitions present but realtime
				// disabled.
				var productState = Convert.ToUInt32(mgObject["productState"] ?? 0);

				// For productState 0x1000, bits 4 to 7 are 0, so definitionsPresent is true. Bits
				// 12 to 15 are 1, so realtimeEnabled is true.
				var definitionsPresent = ((productState >> 4) & 0xF) == 0;
				var realtimeEnabled = ((productState >> 12) & 0xF) != 0;

				list.Add(new
				{
					name = mgObject["displayName"]?.ToString(),
					productState,
					definitionsPresent,
					realtimeEnabled
				});
			}

			return new { elapsedMs = sw.ElapsedMilliseconds, found = list.Count, results = list };
		}
		catch (Exception ex)
		{
			return new { elapsedMs = sw.ElapsedMilliseconds, error = ex.Message };
		}
	}

	public bool GetAllowDebugWindow()
	{
		return AllowDebugWindow;
	}

	public void DebugToggleOffline()
	{
		if (!AllowDebugWindow)
		{
			return;
		}

		// While this is on, IsInternetConnected reports offline without probing, and the toggle
		// only works while the debug window is allowed.
		_debugOffline = !_debugOffline;
		SendDebugMessage($"DebugOffline: {_debugOffline}", false);
	}
}
