/*
 * Stands in for the profiler's snapshot storage and dispatcher used by the console profiler:
 * where a measured snapshot is written and how it is moved to its place, who it belongs to, a
 * progress indicator that shows nothing, and the dispatcher that waits on a condition.
 */
using System;
using System.IO;
using System.Threading;
using JetBrains.Application.Progress;
using JetBrains.DataFlow;
using JetBrains.Util;

namespace JetBrains.Application.Progress
{
  public interface IProgressIndicator
  {
  }

  public class NullProgressIndicator : IProgressIndicator
  {
    public static readonly NullProgressIndicator Instance = new NullProgressIndicator();
  }
}

namespace JetBrains.Profiler.Snapshot
{
  public static class SnapshotFile
  {
    public static FileSystemPath WriteTemporary(string content)
    {
      var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dtp");
      File.WriteAllText(path, content);
      return FileSystemPath.Parse(path);
    }
  }
}

namespace JetBrains.Profiler.Snapshot.Common
{
  public class SnapshotIdentity
  {
    public SnapshotIdentity(int processId, string processName)
    {
      ProcessId = processId;
      ProcessName = processName;
    }

    public int ProcessId { get; private set; }
    public string ProcessName { get; private set; }

    public string ToLog()
    {
      return string.Format(" process='{0}' pid={1}", ProcessName, ProcessId);
    }
  }
}

namespace JetBrains.Profiler.Snapshot.Storage
{
  public static class SnapshotUtil
  {
    public static void Move(IProgressIndicator progress, FileSystemPath from, FileSystemPath to)
    {
      File.Move(from.FullPath, to.FullPath);
    }
  }
}

namespace JetBrains.Threading
{
  public class JetDispatcher
  {
    // True when the condition turned false, false when the timeout passed first.
    public static bool Run(IProperty<bool> condition, TimeSpan timeout, bool throwOnTimeout)
    {
      var done = new ManualResetEventSlim();
      return Lifetimes.Using(lifetime =>
        {
          condition.Change.Advise(lifetime, args =>
            {
              if (!args.New)
                done.Set();
            });
          if (!condition.Value)
            done.Set();
          if (done.Wait(timeout))
            return true;
          if (throwOnTimeout)
            throw new TimeoutException();
          return false;
        });
    }
  }
}
