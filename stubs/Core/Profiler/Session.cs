/*
 * Stands in for the profiler's profile session used by the console profiler. A session launches
 * the application (or follows the attached process) and, with a child-process mask, the
 * descendants whose names match; each such process gets a measure core of its own. A core samples
 * its process from /proc (processor time, threads) while profiling, moves to Waiting when the
 * session is closed, saves on StopSave or when its process exits (a snapshot file of what was
 * measured, handed out through SnapshotDone), and ends on Close. The session is Finished when all
 * its cores have ended; it then hands out its log through LogDone.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using JetBrains.DataFlow;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Profile;
using JetBrains.Profiler.Snapshot;
using JetBrains.Profiler.Snapshot.Common;
using JetBrains.Profiler.Util;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.Profiler.Windows.Info;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Profiler.Profile
{
  public enum MeasureCoreHostProfileStates
  {
    NotConnected,
    Connected,
    Ready,
    Profiling,
    Waiting,
    Saving,
    ProfilingSaved
  }

  public enum CoreCloseWay
  {
    Normally,
    Profiling
  }

  public interface IHostProfile
  {
    IProperty<bool> Finished { get; }
    void CloseAll();
  }

  public interface IHostProfileSubscription
  {
    CollectionEvents<object> Connections { get; }
  }

  public interface IMeasureCoreHostProfile
  {
    IProperty<MeasureCoreHostProfileStates> MeasureState { get; }
    void StopSave();
    bool CanClose(CoreCloseWay way);
    void Close(CoreCloseWay way);
  }

  public class SnapshotDoneEventArgs
  {
    public SnapshotDoneEventArgs(FileSystemPath indexFile, SnapshotIdentity snapshotIdentity)
    {
      IndexFile = indexFile;
      SnapshotIdentity = snapshotIdentity;
    }

    public FileSystemPath IndexFile { get; private set; }
    public SnapshotIdentity SnapshotIdentity { get; private set; }
  }

  public class LogDoneEventArgs
  {
    /// <summary>
    /// This stub's constructor ignores the log and keeps nothing. The platform's event args carry
    /// the log text to whoever takes the event. Here, a handler that takes LogDone gets no text,
    /// and Logger does not print the log either.
    /// </summary>
    public LogDoneEventArgs(string log)
    {
    }
  }
}

namespace JetBrains.Profiler.Launcher
{
  public class HostProfile : IHostProfile, IHostProfileSubscription
  {
    private static readonly TimeSpan ourInterval = TimeSpan.FromMilliseconds(50);
    private readonly Lifetime myLifetime;
    private readonly ProfileConfiguration myConfiguration;
    private readonly PerformanceInfo myInfo;
    // Everything below is touched only by the session thread: the calls of other threads are
    // queued here.
    private readonly BlockingCollection<Action> myActions = new BlockingCollection<Action>();
    private readonly List<MeasureCore> myCores = new List<MeasureCore>();
    private readonly HashSet<int> myTree = new HashSet<int>();
    private readonly HashSet<int> myProfiled = new HashSet<int>();
    private readonly StringBuilder myLog = new StringBuilder();
    private bool myClosed;

    public HostProfile(Lifetime lifetime, ProfileConfiguration configuration)
    {
      myLifetime = lifetime;
      myConfiguration = configuration;
      myInfo = configuration.Info as PerformanceInfo ?? new PerformanceInfo {StartImmediately = true};
      Finished = new Property<bool>("Finished");
      Connections = new CollectionEvents<object>();
      SnapshotDone = new Signal<ResponsibilityEventArgs<SnapshotDoneEventArgs>>();
      LogDone = new Signal<ResponsibilityEventArgs<LogDoneEventArgs>>();
    }

    public IProperty<bool> Finished { get; private set; }
    public CollectionEvents<object> Connections { get; private set; }
    public ISignal<ResponsibilityEventArgs<SnapshotDoneEventArgs>> SnapshotDone { get; private set; }
    public ISignal<ResponsibilityEventArgs<LogDoneEventArgs>> LogDone { get; private set; }
    // The launched application's exit code; 0 while it runs or when it is not known (attached).
    public int ExitCode { get; private set; }

    public void Start()
    {
      var standalone = myConfiguration.Argument as StandaloneArgument;
      var attach = myConfiguration.Argument as AttachArgument;
      Process process = null;
      int pid;
      if (standalone != null)
      {
        process = Process.Start(new ProcessStartInfo(standalone.FileName, standalone.Arguments ?? "") {WorkingDirectory = standalone.WorkingDirectory ?? "", UseShellExecute = false});
        pid = process.Id;
      }
      else if (attach != null && ProcFs.ReadStat(attach.ProcessId) != null)
        pid = attach.ProcessId;
      else
        throw new ArgumentException(attach != null ? "There is no process with the PID " + attach.ProcessId : "The configuration names nothing to profile");
      myTree.Add(pid);
      Connect(pid, process);
      new Thread(Run) {IsBackground = true, Name = "Profile session"}.Start();
      myLifetime.AddAction(myActions.CompleteAdding);
    }

    public void CloseAll()
    {
      Post(() =>
        {
          myClosed = true;
          foreach (var core in myCores.Where(c => c.MeasureState.Value == MeasureCoreHostProfileStates.Profiling))
            core.SetState(MeasureCoreHostProfileStates.Waiting);
        });
    }

    private void Post(Action action)
    {
      try
      {
        myActions.Add(action);
      }
      catch (InvalidOperationException)
      {
        // The session's lifetime has ended.
      }
    }

    private void Run()
    {
      var next = DateTime.UtcNow + ourInterval;
      Action action;
      while (!myActions.IsCompleted)
      {
        var wait = next - DateTime.UtcNow;
        if (myActions.TryTake(out action, wait > TimeSpan.Zero ? wait : TimeSpan.Zero))
          Logger.Catch(action);
        else if (!myLifetime.IsTerminated)
        {
          Logger.Catch(Tick);
          next = DateTime.UtcNow + ourInterval;
        }
      }
    }

    private void Tick()
    {
      var cores = myCores.ToArray();
      var standalone = myConfiguration.Argument as StandaloneArgument;
      if (!myClosed && standalone != null && standalone.ProfileChildProcesses)
        FindChildren(standalone.Scope);
      foreach (var core in cores)
        core.Sample();
    }

    private void FindChildren(ScopeArgument scope)
    {
      var parents = new Dictionary<int, int>();
      foreach (var pid in ProcFs.Pids())
      {
        var stat = ProcFs.ReadStat(pid);
        if (stat != null && stat.IsRunning)
          parents[pid] = stat.ParentId;
      }
      // The tree holds the living descendants of the profiled application, orphans included.
      myTree.RemoveWhere(pid => !parents.ContainsKey(pid));
      bool added;
      do
      {
        added = false;
        foreach (var pair in parents.Where(p => !myTree.Contains(p.Key) && myTree.Contains(p.Value)).ToList())
          added |= myTree.Add(pair.Key);
      } while (added);
      var filters = (scope == null ? null : scope.ProcessFilters) ?? new ProcessFilterArgument[0];
      foreach (var pid in myTree.Where(p => !myProfiled.Contains(p)).ToList())
      {
        var name = ProcFs.ReadName(pid);
        Func<FilterType, bool> matches = type => filters.Any(f => f.Active && f.Type == type &&
          Regex.IsMatch(name, "^" + Regex.Escape(f.ProcessNameFilter).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase));
        if ((matches(FilterType.IncludeByName) || !filters.Any(f => f.Active && f.Type == FilterType.IncludeByName)) && !matches(FilterType.ExcludeByName))
          Connect(pid, null);
      }
    }

    private void Connect(int pid, Process process)
    {
      var core = new MeasureCore(this, pid, process);
      myProfiled.Add(pid);
      myCores.Add(core);
      Connections.Add(core);
      core.SetState(MeasureCoreHostProfileStates.Connected);
      core.SetState(MeasureCoreHostProfileStates.Ready);
      if (myInfo.StartImmediately)
        core.SetState(MeasureCoreHostProfileStates.Profiling);
      core.Sample();
    }

    private void Note(string format, params object[] args)
    {
      myLog.AppendFormat("{0:HH:mm:ss.fff} ", DateTime.Now).AppendFormat(format, args).AppendLine();
    }

    private class MeasureCore : IMeasureCoreHostProfile
    {
      private readonly HostProfile mySession;
      private readonly int myId;
      private readonly Process myProcess;
      private readonly DateTime myStart = DateTime.Now;
      private readonly StringBuilder mySamples = new StringBuilder();
      private string myName;
      private string myCommandLine;
      private TimeSpan myProcessorTime;
      private DateTime? myEnd;
      private bool myEnded;

      public MeasureCore(HostProfile session, int id, Process process)
      {
        mySession = session;
        myId = id;
        myProcess = process;
        myName = ProcFs.ReadName(id);
        myCommandLine = ProcFs.ReadCommandLine(id);
        if (myName == "" && process != null)
        {
          // The process has already ended: it is named as it was started.
          myName = System.IO.Path.GetFileName(process.StartInfo.FileName);
          myCommandLine = (process.StartInfo.FileName + " " + process.StartInfo.Arguments).Trim();
        }
        MeasureState = new Property<MeasureCoreHostProfileStates>("MeasureState");
      }

      public IProperty<MeasureCoreHostProfileStates> MeasureState { get; private set; }

      public void StopSave()
      {
        mySession.Post(() =>
          {
            if (!myEnded && IsMeasuring)
              Save();
          });
      }

      public bool CanClose(CoreCloseWay way)
      {
        return way == CoreCloseWay.Normally || myEnd == null && IsRunning(ProcFs.ReadStat(myId));
      }

      // Closing normally ends the process too; closing a profiling core leaves it running.
      public void Close(CoreCloseWay way)
      {
        mySession.Post(() =>
          {
            if (way == CoreCloseWay.Normally && myEnd == null)
              Logger.CatchSilent(() => (myProcess ?? Process.GetProcessById(myId)).Kill());
            End();
          });
      }

      private bool IsMeasuring
      {
        get { return MeasureState.Value == MeasureCoreHostProfileStates.Profiling || MeasureState.Value == MeasureCoreHostProfileStates.Waiting; }
      }

      private bool IsRunning(ProcStat stat)
      {
        return myProcess != null ? !myProcess.HasExited : stat != null && stat.IsRunning;
      }

      public void SetState(MeasureCoreHostProfileStates state)
      {
        mySession.Note("{0} {1}: {2}", myId, myName, state);
        MeasureState.SetValue(state);
      }

      public void Sample()
      {
        if (myEnded || myEnd != null)
          return;
        var stat = ProcFs.ReadStat(myId);
        if (stat != null && stat.IsRunning)
        {
          // The name and command line change when the process runs another program (exec).
          var name = ProcFs.ReadName(myId);
          if (name != "")
          {
            myName = name;
            myCommandLine = ProcFs.ReadCommandLine(myId);
          }
          if (MeasureState.Value == MeasureCoreHostProfileStates.Profiling)
          {
            myProcessorTime = stat.ProcessorTime;
            // Only processor time and thread count, read from /proc outside the process, are
            // recorded here. The platform's profiler core runs inside the profiled process and
            // records what it calls. So in this stub, MeasureType and ControlKind (ApiControl
            // included) do not change what is measured; they only end up as lines of the snapshot
            // text.
            mySamples.AppendFormat("Sample={0} {1} {2}\n", (long) (DateTime.Now - myStart).TotalMilliseconds, (long) stat.ProcessorTime.TotalMilliseconds, stat.Threads);
          }
        }
        if (IsRunning(stat))
          return;
        myEnd = DateTime.Now;
        if (myProcess != null)
        {
          myProcess.WaitForExit();
          mySession.ExitCode = myProcess.ExitCode;
        }
        if (IsMeasuring)
          Save();
        End();
      }

      private void Save()
      {
        SetState(MeasureCoreHostProfileStates.Saving);
        var text = new StringBuilder()
          .AppendFormat("MeasureType={0}\nControlKind={1}\n", mySession.myInfo.MeasureType, mySession.myConfiguration.CoreOptions.ControlKind)
          .AppendFormat("ProcessId={0}\nName={1}\nCommandLine={2}\n", myId, myName, myCommandLine)
          .AppendFormat("Start={0:o}\nEnd={1:o}\nProcessorTime={2}\n", myStart, myEnd ?? DateTime.Now, myProcessorTime);
        if (myProcess != null && myEnd != null)
          text.AppendFormat("ExitCode={0}\n", myProcess.ExitCode);
        var file = SnapshotFile.WriteTemporary(text.Append("# Sample=<ms since start> <processor ms> <threads>\n").Append(mySamples).ToString());
        var args = new ResponsibilityEventArgs<SnapshotDoneEventArgs>(new SnapshotDoneEventArgs(file, new SnapshotIdentity(myId, myName)));
        mySession.SnapshotDone.Fire(args);
        mySession.Note("{0} {1}: snapshot {2}{3}", myId, myName, file, args.IsTaken ? "" : " not taken, deleted");
        if (!args.IsTaken)
          System.IO.File.Delete(file.FullPath);
        SetState(MeasureCoreHostProfileStates.ProfilingSaved);
      }

      private void End()
      {
        if (myEnded)
          return;
        myEnded = true;
        mySession.Note("{0} {1}: closed", myId, myName);
        mySession.myCores.Remove(this);
        mySession.Connections.Remove(this);
        if (mySession.myCores.Count > 0)
          return;
        var args = new ResponsibilityEventArgs<LogDoneEventArgs>(new LogDoneEventArgs(mySession.myLog.ToString()));
        mySession.LogDone.Fire(args);
        if (!args.IsTaken)
          Logger.LogMessage("Profile session log:\n{0}", mySession.myLog);
        mySession.Finished.SetValue(true);
      }
    }
  }
}
