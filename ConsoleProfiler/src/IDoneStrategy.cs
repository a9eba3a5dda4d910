/*
 * Contract for receiving finished snapshot and log events and for reporting how many snapshot
 * files were saved and where.
 */
using System.Collections.Generic;
using JetBrains.Application.Progress;
using JetBrains.DataFlow;
using JetBrains.Profiler.Profile;
using JetBrains.Util;

namespace JetBrains.dotTrace.ConsoleProfiler
{
  public interface IDoneStrategy
  {
    int TakenSnapshotsCount { get; }
    IEnumerable<FileSystemPath> TakenSnapshots { get; }
    void OnSnapshotDone(ResponsibilityEventArgs<SnapshotDoneEventArgs> args);
    void OnLogDone(ResponsibilityEventArgs<LogDoneEventArgs> args);
  }
}
