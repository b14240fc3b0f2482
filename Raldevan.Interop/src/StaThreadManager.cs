/*
 * Runs named single-threaded-apartment threads, each hosting a hidden Windows Forms message loop,
 * and lets callers run work on them by name. StartThread creates a thread for a new name or adds a
 * reference to an existing one, then blocks until that thread's synchronization context exists.
 * CallOnStaThreadWithTimeout posts a function through that context and waits for its result.
 * ReleaseThread drops a reference and, at zero, closes the form and ends the loop, interrupting
 * the thread if it does not exit in time. One lock guards the name-to-thread dictionary and every
 * reference count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Raldevan.Interfaces.WindowsForms;
using Raldevan.Interop.Resources;

namespace Raldevan.Interop
{
  public class StaThreadManager : IStaThreadManager, IDisposable
  {
    private class StaThreadInfo
    {
      public Thread? Thread { get; set; }
      public SynchronizationContext? Context { get; set; }
      public Form? Form { get; set; }

      /// <summary>
      /// Completed on the STA thread once Context is set, or faulted if setup throws; every
      /// StartThread caller for the name waits on it.
      /// </summary>
      public TaskCompletionSource<bool> InitializationTcs { get; } = new();

      /// <summary>
      /// Counts StartThread calls not yet matched by ReleaseThread; the thread is shut down when
      /// this reaches zero.
      /// </summary>
      public int ReferenceCount { get; set; }
      public string Name { get; set; } = string.Empty;
    }

    private readonly object _lock = new();

    private readonly Dictionary<string, StaThreadInfo> _staThreads = new();

    public string StartThread(string name)
    {
      StaThreadInfo threadInfo;

      lock(_lock)
      {
        if(_staThreads.TryGetValue(name, out StaThreadManager.StaThreadInfo? existingInfo))
        {
          // A repeat start shares the existing thread; the caller still waits below, so arriving
          // during initialization also blocks until ready.
          existingInfo.ReferenceCount++;
          threadInfo = existingInfo;
        }
        else
        {
          // This object and thread was not found in the dictionary, so create a new one.
          threadInfo = new StaThreadInfo { ReferenceCount = 1 };
          var thread = new Thread(() =>
          {
            try
            {
              Application.SetCompatibleTextRenderingDefault(false);

              var hiddenForm = new HiddenForm
              {
                Visible = false,
                ShowInTaskbar = false,
                FormBorderStyle = FormBorderStyle.None,
                Size = new System.Drawing.Size(1, 1),
                Name = name,
                Text = name,
                Icon = Resource.MainLogo
              };
              threadInfo.Form = hiddenForm;
              // The context is installed and stored before SetResult, so waiters never resume to
              // find Context null; posts to it are handled by the loop Application.Run starts.
              SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
              threadInfo.Context = SynchronizationContext.Current;
              threadInfo.InitializationTcs.SetResult(true);
              // Blocks this thread until ReleaseThread posts ExitThread to it.
              Application.Run(hiddenForm);
            }
            catch(Exception ex)
            {
              threadInfo.InitializationTcs.SetException(ex);
            }
          })
          {
            // As a foreground thread it keeps the process alive until released.
            IsBackground = false,
            Name = name,
          };

          thread.SetApartmentState(ApartmentState.STA);
          threadInfo.Thread = thread;
          threadInfo.Name = name;
          _staThreads[name] = threadInfo;
          thread.Start();
        }
      }

      try
      {
        threadInfo.InitializationTcs.Task.GetAwaiter().GetResult();
      }
      catch
      {
        lock(_lock)
        {
          // Removes the entry only if it is still this same object, so a failed start never
          // deletes a newer entry registered under the name.
          if(_staThreads.TryGetValue(name, out StaThreadInfo? current) && current == threadInfo)
          {
            _ = _staThreads.Remove(name);
          }
        }
        throw;
      }
      return name;
    }

    public void ReleaseThread(string name, TimeSpan timeout)
    {
      if(!TryGetThreadInfo(name, out StaThreadInfo? threadInfo) || threadInfo == null)
      {
        return;
      }

      lock(_lock)
      {
        // E.g. two starts then one release: 2 becomes 1 and nothing stops; the next release
        // reaches 0, removes the entry and shuts down outside the lock.
        threadInfo.ReferenceCount--;
        if(threadInfo.ReferenceCount > 0)
        {
          return;
        }
        _ = _staThreads.Remove(name);
      }

      try
      {
        if(threadInfo.Context != null)
        {
          var eventsProcessed = new AutoResetEvent(false);

          // Close and ExitThread must run on the STA thread itself; the finally sets the event
          // even if they throw, so the wait below is not stalled.
          threadInfo.Context.Post(_ =>
          {
            try
            {
              if(threadInfo.Form is { IsDisposed: false })
              {
                threadInfo.Form.Close();
              }
              Application.ExitThread();
            }
            catch(Exception) { }
            finally { eventsProcessed.Set(); }
          }, null);

          // Wait for the form to close and the thread to exit.
          if(eventsProcessed.WaitOne(timeout) && threadInfo.Thread!.Join(timeout))
          {
            return;
          }
        }

        // If posting didn't work, or the thread didn't exit, interrupt it.
        if(threadInfo.Thread is { IsAlive: true })
        {
          // Interrupt only acts if the thread is waiting, sleeping or joining; the Join then
          // allows it one second.
          threadInfo.Thread.Interrupt();
          _ = threadInfo.Thread.Join(TimeSpan.FromSeconds(1));
        }
      }
      catch(Exception) { }
    }

    public T CallOnStaThreadWithTimeout<T>(string name, TimeSpan timeout, Func<T> func)
    {
      if(!TryGetThreadInfo(name, out StaThreadInfo? threadInfo) || threadInfo?.Context == null)
      {
        throw new InvalidOperationException($"STA thread with name '{name}' not started or initialized.");
      }

      // If already on the STA thread, run the function directly to avoid blocking and potential deadlocks.
      if(threadInfo.Thread!.ManagedThreadId == Thread.CurrentThread.ManagedThreadId)
      {
        // Posting and waiting here would block the very loop that must process the post, so the
        // call runs inline.
        return func.Invoke();
      }

      // Create a task to wait for the result or an exception from the STA thread.
      var tcs = new TaskCompletionSource<T>();

      threadInfo.Context.Post(_ =>
      {
        try
        {   // On the STA thread, execute the function and set the result in the TaskCompletionSource.
          tcs.SetResult(func.Invoke());
        }
        catch(Exception ex)
        { // If an exception occurs, set it in the TaskCompletionSource.
          tcs.SetException(ex);
        }
      }, null);

      // Block the current thread until the task completes or the timeout occurs.
      if(!((IAsyncResult)tcs.Task).AsyncWaitHandle.WaitOne(timeout))
      {
        // The posted delegate stays queued and may still run later; its result is then ignored.
        throw new TimeoutException($"Operation on STA thread '{name}' timed out.");
      }

      // Unwrap the inner exception if one occurred.
      return tcs.Task.GetAwaiter().GetResult();
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if(!disposing)
      {
        return;
      }

      List<string> threadNames;
      lock(_lock)
      {
        threadNames = _staThreads.Keys.ToList();
        foreach(StaThreadInfo info in _staThreads.Values)
        {
          // Forcing each count to one makes the single ReleaseThread below reach zero and shut the
          // thread down, whatever starts are outstanding.
          info.ReferenceCount = 1;
        }
      }

      foreach(string name in threadNames)
      {
        ReleaseThread(name, TimeSpan.FromSeconds(1));
      }
    }

    private bool TryGetThreadInfo(string name, out StaThreadInfo? threadInfo)
    {
      lock(_lock)
      {
        return _staThreads.TryGetValue(name, out threadInfo);
      }
    }

    private class HiddenForm : Form
    {
      protected override CreateParams CreateParams
      {
        get
        {
          var cp = base.CreateParams;
          // Adds the tool-window extended style, applied when the window handle is created.
          cp.ExStyle |= Constants.WindowsForms.WS_EX_TOOLWINDOW;
          return cp;
        }
      }
    }
  }
}
