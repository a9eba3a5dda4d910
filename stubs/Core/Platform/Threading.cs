/*
 * Stand-in for the platform's threading service: work queued to run after a delay on the
 * synchronization context the service was created on (the UI thread in a desktop host), or on the
 * thread pool where there is none.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Application;
using JetBrains.DataFlow;

namespace JetBrains.Threading
{
  public interface IThreading
  {
    void QueueAt(Lifetime lifetime, string name, TimeSpan delay, Action action);
  }

  [ShellComponent]
  public class Threading : IThreading
  {
    private readonly SynchronizationContext myContext = SynchronizationContext.Current;

    public void QueueAt(Lifetime lifetime, string name, TimeSpan delay, Action action)
    {
      Task.Delay(delay).ContinueWith(_ =>
      {
        SendOrPostCallback run = state =>
        {
          if (!lifetime.IsTerminated)
            action();
        };
        if (myContext != null)
          myContext.Post(run, null);
        else
          run(null);
      });
    }
  }
}
