/*
 * The console profiler's profiling through its own Main: an app run to its end with its exit
 * code, a matching child process, the timeout, an attached .NET process, a PID that is not one,
 * the XML configuration and unusable snapshot paths; then the done strategy's snapshot numbering
 * and ProfileController's way through the core states.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using JetBrains.DataFlow;
using JetBrains.dotTrace.ConsoleProfiler;
using JetBrains.Profiler.Profile;
using JetBrains.Profiler.Snapshot.Common;
using JetBrains.Util;
using Xunit;
using ProgramMain = JetBrains.dotTrace.ConsoleProfiler.Descriptors.Program;
using States = JetBrains.Profiler.Profile.MeasureCoreHostProfileStates;

namespace Tests
{
  [Collection("Console")]
  public class ProfilerRunTests : IDisposable
  {
    private readonly string myDirectory = Directory.CreateTempSubdirectory("cp-run").FullName;

    public void Dispose()
    {
      Directory.Delete(myDirectory, true);
    }

    /// <summary>
    /// Returns Main's exit code unchanged and joins standard output and standard error into one
    /// text, output first, so a test can look for a message without caring which stream carries it.
    /// </summary>
    private static int Run(out string text, params string[] args)
    {
      string output;
      string errors;
      var code = ConsoleProfilerStartTests.Run(args, out output, out errors);
      text = output + errors;
      return code;
    }

    private string InDir(string name)
    {
      return Path.Combine(myDirectory, name);
    }

    /// <summary>
    /// Reads a snapshot written as name=value lines: it takes the first line starting with the name
    /// and '=', and returns what follows. For "ExitCode=3", Substring(8 + 1) gives "3". If no line
    /// matches, First throws and the test fails.
    /// </summary>
    private static string Field(string snapshot, string name)
    {
      return snapshot.Split('\n').First(l => l.StartsWith(name + "=")).Substring(name.Length + 1);
    }

    [Fact]
    public void AppRunsToItsEndIntoGeneratedSnapshotWithTransparentExitCode()
    {
      var workDir = Directory.CreateDirectory(InDir("wd")).FullName;
      string text;
      // The shell writes its working directory into a file named where and exits with 3. With
      // /transparent_exit_code the profiler returns that 3. Because the last argument is a
      // directory, the profiler names the snapshot itself.
      Assert.Equal(3, Run(out text, "/app=/bin/sh", "/args=-c \"pwd > where; exit 3\"", "/work_dir=" + workDir, "/transparent_exit_code", myDirectory));
      Assert.Equal(workDir, File.ReadAllText(Path.Combine(workDir, "where")).Trim());
      // Single fails unless exactly one .dtp file was generated. MeasureType is Sampling because
      // no /profiling_type was given.
      var snapshot = File.ReadAllText(Directory.GetFiles(myDirectory, "*.dtp").Single());
      Assert.Equal("Sampling", Field(snapshot, "MeasureType"));
      Assert.Equal("3", Field(snapshot, "ExitCode"));
    }

    [Fact]
    public void MatchingChildProcessGetsSecondNumberedSnapshot()
    {
      string text;
      // The shell starts sleep as a child, and the filter sl* matches it, so both processes are
      // profiled. Without /transparent_exit_code, Main returns 0 although the shell exits with 5.
      Assert.Equal(0, Run(out text, "/app=/bin/sh", "/args=-c \"sleep 0.4; exit 5\"", "/child_process_filter=sl*", "/profiling_type=tracing", InDir("s.dtp")));
      // The child's snapshot takes the given name with -2 before the extension.
      var snapshots = new[] {"s.dtp", "s-2.dtp"}.Select(n => File.ReadAllText(InDir(n))).ToList();
      Assert.Equal(new[] {"sh", "sleep"}, snapshots.Select(s => Field(s, "Name")).OrderBy(n => n));
      Assert.All(snapshots, s => Assert.Equal("Tracing", Field(s, "MeasureType")));
      // Exactly two files are expected, so no further snapshot or other file was left in the
      // directory.
      Assert.Equal(2, Directory.GetFiles(myDirectory).Length);
    }

    [Fact]
    public void TimeoutTakesSnapshotAndLeavesAppRunning()
    {
      var watch = Stopwatch.StartNew();
      string text;
      // /timeout=1 ends profiling while sleep 5 still runs. The 1-to-4-second range shows the
      // profiler neither returned at once nor waited for the app to end.
      Assert.Equal(0, Run(out text, "/app=/bin/sleep", "/args=5", "/timeout=1", "/use_api", InDir("t.dtp")));
      Assert.InRange(watch.Elapsed.TotalSeconds, 1, 4);
      var snapshot = File.ReadAllText(InDir("t.dtp"));
      Assert.Equal("ApiControl", Field(snapshot, "ControlKind"));
      // The app had not exited when the snapshot was taken, so no exit code is recorded.
      Assert.DoesNotContain("ExitCode=", snapshot);
      // The process ID stored in the snapshot must still be running after Main returns. It is
      // killed so it does not outlive the test.
      using (var sleep = Process.GetProcessById(int.Parse(Field(snapshot, "ProcessId"))))
      {
        Assert.False(sleep.HasExited);
        sleep.Kill();
      }
    }

    [Fact]
    public void AttachedDotnetProcessIsProfiledUntilItExits()
    {
      // A .NET process that lives about a second: the console profiler itself, profiling sleep.
      var start = new ProcessStartInfo("dotnet") {ArgumentList = {typeof(ProgramMain).Assembly.Location, "/app=/bin/sleep", "/args=1.5", myDirectory}, RedirectStandardOutput = true};
      using (var dotnet = Process.Start(start))
      {
        var maps = "/proc/" + dotnet.Id + "/maps";
        // This polls up to 100 times at 50 ms, about five seconds, until the child's memory map
        // shows the runtime library loaded, so the attach below meets a process that is already
        // .NET. If the library never appears, the loop just ends.
        for (var i = 0; i < 100 && !File.ReadAllText(maps).Contains("/libcoreclr.so"); i++)
          Thread.Sleep(50);
        string text;
        // With /pid, profiling lasts until the attached process exits, and only then does Main
        // return 0.
        Assert.Equal(0, Run(out text, "/pid=" + dotnet.Id, InDir("a.dtp")));
        // Reaping the exited child may lag a little; a process still running would have over a second left.
        Assert.True(dotnet.WaitForExit(500));
        Assert.Equal(dotnet.Id.ToString(), Field(File.ReadAllText(InDir("a.dtp")), "ProcessId"));
      }
    }

    [Fact]
    public void PidOfNonDotnetProcessListsDotnetProcesses()
    {
      using (var sleep = Process.Start("/bin/sleep", "5"))
      {
        string text;
        Assert.Equal(-1, Run(out text, "/pid=" + sleep.Id, InDir("p.dtp")));
        // The process is killed before the assertions, so a failing assertion does not leave it
        // running.
        sleep.Kill();
        Assert.Contains("Unable to find the process with the PID " + sleep.Id, text);
        // This test's own process is a .NET process.
        Assert.Contains(Environment.ProcessId + " - ", text);
      }
    }

    [Fact]
    public void XmlConfigurationProfilesLikeCommandLine()
    {
      var root = new DirectoryInfo(AppContext.BaseDirectory);
      // This walks up from the test's output folder to the one holding the solution file, where
      // the sample configuration lives. If no ancestor has it, root becomes null and the loop
      // throws.
      while (!File.Exists(Path.Combine(root.FullName, "Tools.slnx")))
        root = root.Parent;
      string text;
      Assert.Equal(0, Run(out text, Path.Combine(root.FullName, "ConsoleProfiler", "sample-config.xml"), myDirectory));
      // The sample configuration is expected to profile a shell and its sleep child, giving two
      // snapshots named after those processes.
      Assert.Equal(new[] {"sh", "sleep"}, Directory.GetFiles(myDirectory).Select(f => Field(File.ReadAllText(f), "Name")).OrderBy(n => n));
      File.WriteAllText(InDir("bad.xml"), "not xml");
      Assert.Equal(-1, Run(out text, InDir("bad.xml"), myDirectory));
      Assert.Contains("Invalid config file format", text);
    }

    [Theory]
    [InlineData("missing/x.dtp", "doesn't exist")]
    [InlineData("taken.dtp", "already exists")]
    public void UnusableSnapshotPathIsReported(string name, string message)
    {
      // taken.dtp exists in both cases, so the first case meets a missing folder and the second an
      // existing file. Either way Main returns -1 with the matching message.
      File.WriteAllText(InDir("taken.dtp"), "");
      string text;
      Assert.Equal(-1, Run(out text, "/app=/bin/true", InDir(name)));
      Assert.Contains(message, text);
    }

    [Fact]
    public void DoneStrategyNumbersSnapshotsAndFlagsFailedSave()
    {
      // The done strategy is looked up by name through reflection and built with run.dtp as its
      // base path.
      var type = typeof(ProgramMain).Assembly.GetType("JetBrains.dotTrace.ConsoleProfiler.Descriptors.DoneStrategy");
      var strategy = (IDoneStrategy) Activator.CreateInstance(type, InDir("run.dtp"));
      // Because run-3.dtp already exists, the third snapshot cannot be saved under its number.
      // OnSnapshotDone then throws "Cannot save snapshot", and the other three are still saved.
      File.WriteAllText(InDir("run-3.dtp"), "");
      for (var i = 1; i <= 4; i++)
      {
        var file = InDir(i + ".tmp");
        File.WriteAllText(file, "");
        var args = new ResponsibilityEventArgs<SnapshotDoneEventArgs>(new SnapshotDoneEventArgs(FileSystemPath.Parse(file), new SnapshotIdentity(i, "app")));
        if (i == 3)
          Assert.Contains("Cannot save snapshot", Assert.ThrowsAny<Exception>(() => strategy.OnSnapshotDone(args)).Message);
        else
          strategy.OnSnapshotDone(args);
      }
      // Only saved snapshots are listed, in call order. The fourth still gets -4, not the freed
      // third number.
      Assert.Equal(new[] {"run.dtp", "run-2.dtp", "run-4.dtp"}, strategy.TakenSnapshots.Select(p => p.Name));
      // The error flag, read through reflection, stays true after the later successful save.
      Assert.True((bool) type.GetProperty("HasErrorsOnSavingSnapshot").GetValue(strategy));
    }

    /// <summary>
    /// Every call from the session and from each FakeCore goes into this one Calls list, so the
    /// order across all of them can be checked. Each FakeCore adds itself to Connections when it is
    /// built.
    /// </summary>
    private class FakeSession : IHostProfile, IHostProfileSubscription
    {
      public readonly List<string> Calls = new List<string>();
      public IProperty<bool> Finished { get; } = new Property<bool>("Finished");
      public CollectionEvents<object> Connections { get; } = new CollectionEvents<object>();

      public void CloseAll()
      {
        Calls.Add("CloseAll");
      }
    }

    /// <summary>
    /// The test sets MeasureState by hand. StopSave and Close only log the core's name and the
    /// call. CanClose always accepts Normally and accepts other ways only when running is true.
    /// </summary>
    private class FakeCore : IMeasureCoreHostProfile
    {
      private readonly string myName;
      private readonly List<string> myCalls;
      private readonly bool myRunning;

      public FakeCore(string name, States state, bool running, FakeSession session)
      {
        myName = name;
        myCalls = session.Calls;
        myRunning = running;
        MeasureState = new Property<States>(name, state);
        session.Connections.Add(this);
      }

      public IProperty<States> MeasureState { get; private set; }

      public void StopSave()
      {
        myCalls.Add(myName + " StopSave");
      }

      public bool CanClose(CoreCloseWay way)
      {
        return way == CoreCloseWay.Normally || myRunning;
      }

      public void Close(CoreCloseWay way)
      {
        myCalls.Add(myName + " Close " + way);
      }
    }

    [Fact]
    public void ProfileControllerStopsEachCoreThroughItsStates()
    {
      // ProfileController is a non-public nested type, built through reflection from a lifetime
      // and the session.
      var type = typeof(ConsoleProfilerRunner).GetNestedType("ProfileController", BindingFlags.NonPublic);
      using (var definition = Lifetimes.Define(Lifetime.Eternal))
      {
        var lifetime = definition.Lifetime;
        var session = new FakeSession();
        var controller = Activator.CreateInstance(type, lifetime, session);
        var running = new FakeCore("running", States.Profiling, true, session);
        new FakeCore("ready", States.Ready, true, session);
        var exiting = new FakeCore("exiting", States.Profiling, false, session);
        // A state change before the stop request must cause no call at all.
        running.MeasureState.SetValue(States.Waiting);
        Assert.Empty(session.Calls);
        // Stop returns true. It calls CloseAll, closes the Ready core Normally and asks the
        // Waiting core to StopSave, while the Profiling core "exiting" gets no call yet. The calls
        // are compared sorted, so their order is not checked.
        Assert.True((bool) type.GetMethod("StopProfilerAndGetSnapshots").Invoke(controller, null));
        Assert.Equal(new[] {"CloseAll", "ready Close Normally", "running StopSave"}, session.Calls.OrderBy(c => c));
        session.Calls.Clear();
        running.MeasureState.SetValue(States.Saving);
        running.MeasureState.SetValue(States.ProfilingSaved);
        // The running core goes from Saving and ProfilingSaved back to Ready and is then closed
        // with the Profiling way, which its CanClose accepts.
        running.MeasureState.SetValue(States.Ready);
        // "exiting", whose CanClose accepts only Normally, is closed Normally once it reaches
        // ProfilingSaved.
        exiting.MeasureState.SetValue(States.ProfilingSaved);
        // A core connecting after the stop request is closed Normally once it reaches Connected.
        new FakeCore("late", States.NotConnected, true, session).MeasureState.SetValue(States.Connected);
        Assert.Equal(new[] {"running Close Profiling", "exiting Close Normally", "late Close Normally"}, session.Calls);
        // A controller whose session has no cores returns false.
        Assert.False((bool) type.GetMethod("StopProfilerAndGetSnapshots").Invoke(Activator.CreateInstance(type, lifetime, new FakeSession()), null));
      }
    }
  }
}
