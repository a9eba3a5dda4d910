/*
 * Subscribes to MSBuild build events and keeps in memory a trace of every project, target and task
 * start and finish, each target's and task's own and total time by name, how often each project
 * started, an indented project-nesting trace with the milliseconds between project events, and
 * formatted error lines. Initialize must run first, because it creates the stacks and lists the
 * handlers write into. Shutdown then writes everything to four text files and drops most of the
 * state. Targets and tasks are timed on two separate AssignmentStack instances, and the whole
 * build's time lives in the shared static Timer under one key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Build.Framework;
using JetBrains.Util;
using JetBrains.Util.Logging;
using ILogger = Microsoft.Build.Framework.ILogger;

namespace MSBuildProfilingLogger
{
  public class ProfilingLogger : ILogger
  {
    private const string DEBUG_FILE_PATH = @"C:\work\projectsBuilding.txt";
    private const string PROJ_HIERARCHY_FILE_PATH = @"C:\work\projHierarchy.txt";
    private const string HIERARCHY_FILE_PATH = @"C:\work\hierarchy.txt";
    private const string ERRORS_FILE_PATH = @"C:\work\errors.txt";

    /// <summary>
    /// Targets and tasks use separate stacks, so a finished task's time is taken out of an
    /// enclosing task's own time, never out of the target it ran in.
    /// </summary>
    private AssignmentStack myTargetStack;
    private AssignmentStack myTaskStack;
    /// <summary>
    /// Grows by two spaces when a project starts and shrinks by two when it finishes, so its length
    /// is twice the current project nesting depth.
    /// </summary>
    private string myIndent = "";
    private List<string> myEvents;
    /// <summary>
    /// Number of ProjectStarted events seen for each project file path.
    /// </summary>
    private Dictionary<string, int> myProjectsEnterTimes;
    public static Timer Timers = new Timer();
    private List<string> myProjectEvents = new List<string>();
    private Dictionary<string, int> myTimesProjectRun = new Dictionary<string, int>();
    /// <summary>
    /// Millisecond timestamp of the last build start or project start or finish, used by LogTime to
    /// measure the gap since then.
    /// </summary>
    private long myLastProjectEventTime;
    private readonly List<string> myErrors = new List<string>();

    public void Initialize(IEventSource source)
    {
      myTargetStack = new AssignmentStack();
      myTaskStack = new AssignmentStack();
      myEvents = new List<string>();
      myProjectsEnterTimes = new Dictionary<string, int>();

      // Each handler runs inside Logger.Catch rather than being attached directly.
      source.ProjectStarted += (sender, args) => Logger.Catch(() => OnProjectStartedEventHandler(args));
      source.ProjectFinished += (sender, args) => Logger.Catch(() => OnProjectFinishedEventHandler(args));
      source.TargetStarted += (sender, args) => Logger.Catch(() => OnTargetStartedEventHandler(args));
      source.TargetFinished += (sender, args) => Logger.Catch(() => OnTargetFinishedEventHandler(args));
      source.TaskStarted += (sender, args) => Logger.Catch(() => OnTaskStartedEventHandler(args));
      source.TaskFinished += (sender, args) => Logger.Catch(() => OnTaskFinishedEventHandler(args));
      source.BuildStarted += (sender, args) => Logger.Catch(() => OnBuildStartedEventHandler(args));
      source.ErrorRaised += (sender, args) => Logger.Catch(() => OnErrorEventHandler(args));
    }

    public void Shutdown()
    {
      // The build timer is stopped before the summary is built, so the BuildTime line includes the
      // whole build.
      Timers.StopTimer("BuildTime");

      // Pairs each target name with its accumulated (own, total) times, so the list can be sorted
      // by own time, largest first, with name breaking ties.
      IEnumerable<Pair<Pair<long, long>, string>> list = myTargetStack.ProcessOwnTime.Keys.Select(s => new Pair<Pair<long, long>, string>(myTargetStack.ProcessOwnTime[s], s));
      var debugInfo = new List<string>();
      debugInfo.AddRange(Timers.GetTimers().Select(pair => pair.First + ": " + pair.Second));
      debugInfo.AddRange(list.OrderByDescending(pair => pair.First.First).ThenBy(pair => pair.Second).Select(pair => pair.First + " " + pair.Second).ToList());

      IEnumerable<Pair<Pair<long, long>, string>> taskList = myTaskStack.ProcessOwnTime.Keys.Select(s => new Pair<Pair<long, long>, string>(myTaskStack.ProcessOwnTime[s], s));
      List<string> fullTaskList = taskList.OrderByDescending(pair => pair.First.First).ThenBy(pair => pair.Second).Select(pair => pair.First + " " + pair.Second).ToList();
      debugInfo.Add("--------- Tasks ----------");
      debugInfo.AddRange(fullTaskList);

      debugInfo.Add("--------- Projects ----------");
      // Negating the count sorts projects by start count, highest first.
      debugInfo.AddRange(myProjectsEnterTimes.OrderBy(pair => -pair.Value).Select(pair => pair.Value + " " + pair.Key));

      File.WriteAllLines(DEBUG_FILE_PATH, debugInfo.ToArray());
      File.WriteAllLines(HIERARCHY_FILE_PATH, myEvents.ToArray());

      myProjectsEnterTimes = null;
      myEvents = null;
      myTargetStack = null;
      myTaskStack = null;

      File.WriteAllLines(PROJ_HIERARCHY_FILE_PATH, myProjectEvents.ToArray());
      myProjectEvents = null;
      myTimesProjectRun = null;

      File.WriteAllLines(ERRORS_FILE_PATH, myErrors.ToArray());
    }

    private void OnBuildStartedEventHandler(BuildStartedEventArgs e)
    {
      myLastProjectEventTime = GetCurrentTime();
      // Reset clears time from any earlier build before the timer starts, so BuildTime covers only
      // this build.
      Timers.Reset("BuildTime");
      Timers.StartTimer("BuildTime");
    }

    private void OnProjectStartedEventHandler(ProjectStartedEventArgs args)
    {
      myEvents.Add("Started project " + args.ProjectFile);
      String projectName = args.ProjectFile;
      int cnt;
      // TryGetValue leaves cnt at 0 for a new project, so its first start stores 1.
      myProjectsEnterTimes.TryGetValue(projectName, out cnt);
      myProjectsEnterTimes[projectName] = cnt + 1;
      // Called before the indent grows, so the gap before a project starts is written at its
      // parent's indent.
      LogTime();
      myProjectEvents.Add(String.Format("{0}->{1}", myIndent, projectName));
      myIndent += "  ";
      var cntOfExecuting = myTimesProjectRun.TryGetValueNullable(projectName);
      if (!cntOfExecuting.HasValue)
      {
        if (myIndent.Length <= 4)
          myTimesProjectRun[projectName] = 2;
        else
          myTimesProjectRun[projectName] = 1;
      }
      else
        myTimesProjectRun[projectName] = cntOfExecuting.Value + 1;
    }


    private void OnProjectFinishedEventHandler(ProjectFinishedEventArgs args)
    {
      myEvents.Add(String.Format("Finished project ({0}) {1}", args.Succeeded, args.ProjectFile));
      // Called before the indent shrinks, so the gap before a project finishes is written at the
      // finishing project's indent.
      LogTime();
      myIndent = myIndent.Substring(2);
      myProjectEvents.Add(String.Format("{0}<-{1}", myIndent, args.ProjectFile));
    }

    private void OnTaskStartedEventHandler(TaskStartedEventArgs args)
    {
      myEvents.Add("Started task    " + args.TaskName + " (" + args.SenderName + ") " + args.ProjectFile);
      myTaskStack.Push(args.TaskName);
    }

    private void OnTaskFinishedEventHandler(TaskFinishedEventArgs args)
    {
      myEvents.Add(String.Format("Finished task   ({0}) {1} {2}", args.Succeeded, args.TaskName, args.ProjectFile));
      myTaskStack.Pop();
    }

    private void OnTargetStartedEventHandler(TargetStartedEventArgs args)
    {
      myEvents.Add("Started target  " + args.TargetName + " " + args.ProjectFile);
      myTargetStack.Push(args.TargetName);
    }

    private void OnTargetFinishedEventHandler(TargetFinishedEventArgs args)
    {
      myEvents.Add(String.Format("Finished target ({0}) {1} {2}", args.Succeeded, args.TargetName, args.ProjectFile));
      myTargetStack.Pop();
    }

    private void OnErrorEventHandler(BuildErrorEventArgs e)
    {
      myErrors.Add(
        String.Format("{0}\n  {1} {2} ({3}, {4}) - ({5}, {6}) {7} {8}", e.Message, e.Code, e.Subcategory, e.LineNumber,
          e.ColumnNumber, e.EndLineNumber, e.EndColumnNumber, e.File, e.BuildEventContext));
    }

    private void LogTime()
    {
      long currentTime = GetCurrentTime();
      // Gap in milliseconds since the previous project event, written as a line of its own at the
      // current indent.
      myProjectEvents.Add(String.Format("{0}{1}", myIndent, currentTime - myLastProjectEventTime));
      myLastProjectEventTime = currentTime;
    }

    public static long GetCurrentTime()
    {
      // Converts local-clock ticks to whole milliseconds, the unit for every time this logger
      // records.
      return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
    }

    public LoggerVerbosity Verbosity { get; set; }
    public string Parameters { get; set; }

    /// <summary>
    /// Times nested named steps: each Pop credits the finished step's time to its parent as time
    /// not its own, then adds the step's own and total time to its name's totals.
    /// </summary>
    private class AssignmentStack
    {
      private readonly Stack<TargetTimes> myStack;

      internal AssignmentStack()
      {
        myStack = new Stack<TargetTimes>();
        ProcessOwnTime = new Dictionary<string, Pair<long, long>>();
      }

      /// <summary>
      /// Maps a name to a pair of summed own time (First) and summed total time (Second), in
      /// milliseconds, over every run with that name.
      /// </summary>
      internal Dictionary<string, Pair<long, long>> ProcessOwnTime { get; private set; }

      internal void Push(string name)
      {
        myStack.Push(new TargetTimes(name));
      }

      internal void Pop()
      {
        TargetTimes pop = myStack.Pop();
        long now = GetCurrentTime();
        // Example: A starts at 0, B starts at 10 and ends at 40, so B's time of 30 is added to A's
        // NotOwnTime. A ends at 100, so A's total is 100 and its own time is 100 - 30 = 70.
        long time = now - pop.StartTime;

        if (myStack.Count > 0)
          myStack.Peek().NotOwnTime += time;

        if (!ProcessOwnTime.ContainsKey(pop.Name))
          ProcessOwnTime[pop.Name] = new Pair<long, long>();

        var processOwnTime = ProcessOwnTime[pop.Name];
        // Adding to the existing pair means repeated runs of the same name add up instead of
        // replacing earlier results.
        ProcessOwnTime[pop.Name] = new Pair<long, long>(processOwnTime.First + time - pop.NotOwnTime, processOwnTime.Second + time);
      }
    }

    private class TargetTimes
    {
      private readonly string myName;
      private readonly long myStartTime;

      internal TargetTimes(string name)
      {
        myName = name;
        myStartTime = GetCurrentTime();
        NotOwnTime = 0;
      }

      internal long StartTime
      {
        get { return myStartTime; }
      }

      internal long NotOwnTime { get; set; }

      public string Name
      {
        get { return myName; }
      }
    }
  }

  /// <summary>
  /// Stores one running sum per id. Start subtracts the current time and Stop adds it back, so each
  /// Start/Stop pair adds its elapsed milliseconds. Example: after Reset, Start at 1000 gives
  /// -1000, and Stop at 1500 gives 500.
  /// </summary>
  public class Timer
  {
    private Dictionary<string, long> myTimes;

    public Timer()
    {
      myTimes = new Dictionary<string, long>();
    }

    public void StartTimer(string id)
    {
      myTimes[id] = myTimes.GetOrCreateValue(id, () => 0L) - ProfilingLogger.GetCurrentTime();
    }

    public void StopTimer(string id)
    {
      myTimes[id] = myTimes.GetOrCreateValue(id, () => 0L) + ProfilingLogger.GetCurrentTime();
    }

    public IEnumerable<Pair<string, long>> GetTimers()
    {
      // Values are only meaningful when each Start has a matching Stop; while a timer is running
      // its value is a negative, partial sum.
      return myTimes.Keys.Select(s => new Pair<string, long>(s, myTimes[s]));
    }

    public void Reset(string id)
    {
      myTimes[id] = 0;
    }
  }
}
