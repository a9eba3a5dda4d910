/*
 * The build profiling logger: a real build with a compile error loaded with the logger writes the
 * four files, and a scripted event source checks the timing rules (a nested target's time leaves
 * its parent's own time, a task's does not; repeated names add up) and the project counts and
 * nesting trace. The logger writes into the current folder under fixed names, so these tests run
 * one at a time, in one class.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Build.Framework;
using MSBuildProfilingLogger;
using Xunit;

namespace Tests
{
  public class ProfilingLoggerTests
  {
    /// <summary>
    /// On Unix these backslash names are single file names, not paths. Path.Combine places them
    /// inside the build folder, and a bare File.ReadAllLines reads them from the current folder.
    /// </summary>
    private const string Summary = @"C:\work\projectsBuilding.txt";
    private const string Nesting = @"C:\work\projHierarchy.txt";

    [Fact]
    public void RealBuildWritesTheFourFiles()
    {
      var dir = Directory.CreateTempSubdirectory("pl").FullName;
      try
      {
        var proj = Path.Combine(dir, "p.csproj");
        var code = Path.Combine(dir, "a.cs");
        // The code has a syntax error, so the build fails but still runs CoreCompile and Csc.
        // -nr:false turns off node reuse.
        File.WriteAllText(proj, "<Project Sdk=\"Microsoft.NET.Sdk\"><PropertyGroup><TargetFramework>net10.0</TargetFramework></PropertyGroup></Project>");
        File.WriteAllText(code, "class A { int x = ; }");
        var logger = "-logger:MSBuildProfilingLogger.ProfilingLogger," + typeof(ProfilingLogger).Assembly.Location;
        using (var process = Process.Start(new ProcessStartInfo("dotnet", new[] { "build", proj, "-nr:false", logger }) { WorkingDirectory = dir, RedirectStandardOutput = true }))
        {
          // Reading standard output to its end before WaitForExit keeps a full pipe from blocking
          // the build.
          process.StandardOutput.ReadToEnd();
          process.WaitForExit();
          Assert.NotEqual(0, process.ExitCode);
        }
        var summary = File.ReadAllLines(Path.Combine(dir, Summary));
        Assert.Matches(@"^BuildTime: \d+$", summary[0]);
        // Target lines come before the first "---" line and task lines follow the Tasks header.
        // Each has the form "(number, number) name".
        Assert.Contains(summary.TakeWhile(l => !l.StartsWith("---")), l => Regex.IsMatch(l, @"^\(\d+, \d+\) CoreCompile$"));
        Assert.Contains(summary.SkipWhile(l => l != "--------- Tasks ----------"), l => Regex.IsMatch(l, @"^\(\d+, \d+\) Csc$"));
        Assert.Matches(@"^\d+ " + Regex.Escape(proj) + "$", summary.Last());
        var events = File.ReadAllLines(Path.Combine(dir, @"C:\work\hierarchy.txt"));
        // Every event line carries the project path. The finished lines show False because the
        // build failed.
        foreach (var line in new[] { "Started project ", "Started target  CoreCompile ", "Started task    Csc (MSBuild) ", "Finished task   (False) Csc ", "Finished target (False) CoreCompile ", "Finished project (False) " })
          Assert.Contains(line + proj, events);
        var nesting = File.ReadAllLines(Path.Combine(dir, Nesting));
        // Odd lines hold the enter and leave marks and even lines hold numbers, so a single
        // project yields exactly these two distinct marks.
        Assert.Equal(new[] { "->" + proj, "<-" + proj }, nesting.Where((l, i) => i % 2 == 1).Select(l => l.Trim()).Distinct());
        Assert.All(nesting.Where((l, i) => i % 2 == 0), l => Assert.Matches(@"^ *\d+$", l));
        var errors = File.ReadAllLines(Path.Combine(dir, @"C:\work\errors.txt"));
        Assert.Equal(2, errors.Length);
        Assert.Equal("  CS1525  (1, 19) - (0, 0) " + code, Regex.Replace(errors[1], " Node=.*", ""));
      }
      finally
      {
        Directory.Delete(dir, true);
      }
    }

    [Fact]
    public void NestedTargetLeavesParentOwnTimeButTaskDoesNot()
    {
      var summary = Run(s => s.Target("Outer", () => { s.Target("Inner", () => Thread.Sleep(40)); s.Task("Work", 40); }));
      var outer = Times(summary, "Outer");
      var inner = Times(summary, "Inner");
      // In each line the first number is the item's own time and the second its total. Outer's
      // total equals its own time plus Inner's total, so the nested target leaves Outer's own
      // time.
      Assert.Equal(outer[1], outer[0] + inner[1]);
      // Work's 40 ms stays in Outer's own time, so both own times reach at least 35, leaving timer
      // slack below 40.
      Assert.True(inner[0] >= 35 && outer[0] >= 35, string.Join(" ", summary));
    }

    [Fact]
    public void RepeatedNamesAddUp()
    {
      var copy = Times(Run(s => { s.Task("Copy", 30); s.Task("Copy", 30); }), "Copy");
      // Both Copy runs add into one line. With nothing nested, own time equals total time, and 30
      // + 30 is at least 55.
      Assert.True(copy[0] == copy[1] && copy[1] >= 55, copy[1].ToString());
    }

    [Fact]
    public void ProjectsSortByStartCountAndNestingShowsGaps()
    {
      var summary = Run(s => s.Project("a", () => { Thread.Sleep(40); s.Project("b", () => { }); s.Project("b", () => { }); }));
      // Projects are listed as "count name", highest count first: b started twice, a once.
      Assert.Equal(new[] { "2 b", "1 a" }, summary.SkipWhile(l => l != "--------- Projects ----------").Skip(1));
      var nesting = File.ReadAllLines(Nesting);
      Assert.Equal(new[] { "->a", "  ->b", "  <-b", "<-a" }, nesting.Where(l => !Regex.IsMatch(l, @"^ *\d+$")).Distinct());
      Assert.True(nesting[2].StartsWith("  ") && long.Parse(nesting[2]) >= 35, nesting[2]);
    }

    /// <summary>
    /// Initialize must come before Start, because Source raises its events directly. Shutdown is
    /// expected to write the files that are then read from the current folder.
    /// </summary>
    private static string[] Run(Action<Source> build)
    {
      var logger = new ProfilingLogger();
      var source = new Source();
      logger.Initialize(source);
      source.Start();
      build(source);
      logger.Shutdown();
      return File.ReadAllLines(Summary);
    }

    private static long[] Times(string[] summary, string name)
    {
      // This takes the single summary line ending in ") name" and returns its numbers, so "(12,
      // 52) Outer" gives [12, 52].
      return Regex.Matches(summary.Single(l => l.EndsWith(") " + name)), @"\d+").Select(m => long.Parse(m.Value)).ToArray();
    }

#pragma warning disable CS0067
    /// <summary>
    /// Each method raises a start event, runs its body and raises the finish event, all on the
    /// caller's thread, so the sleeps inside become the measured times. Targets and tasks all name
    /// project "p".
    /// </summary>
    private class Source : IEventSource
    {
      public event BuildMessageEventHandler MessageRaised;
      public event BuildErrorEventHandler ErrorRaised;
      public event BuildWarningEventHandler WarningRaised;
      public event BuildStartedEventHandler BuildStarted;
      public event BuildFinishedEventHandler BuildFinished;
      public event ProjectStartedEventHandler ProjectStarted;
      public event ProjectFinishedEventHandler ProjectFinished;
      public event TargetStartedEventHandler TargetStarted;
      public event TargetFinishedEventHandler TargetFinished;
      public event TaskStartedEventHandler TaskStarted;
      public event TaskFinishedEventHandler TaskFinished;
      public event CustomBuildEventHandler CustomEventRaised;
      public event BuildStatusEventHandler StatusEventRaised;
      public event AnyEventHandler AnyEventRaised;

      public void Start()
      {
        BuildStarted(this, new BuildStartedEventArgs("", null));
      }

      public void Project(string file, Action inside)
      {
        ProjectStarted(this, new ProjectStartedEventArgs("", null, file, "", null, null));
        inside();
        ProjectFinished(this, new ProjectFinishedEventArgs("", null, file, true));
      }

      public void Target(string name, Action inside)
      {
        TargetStarted(this, new TargetStartedEventArgs("", null, name, "p", "p"));
        inside();
        TargetFinished(this, new TargetFinishedEventArgs("", null, name, "p", "p", true));
      }

      public void Task(string name, int sleep)
      {
        TaskStarted(this, new TaskStartedEventArgs("", null, "p", "p", name));
        Thread.Sleep(sleep);
        TaskFinished(this, new TaskFinishedEventArgs("", null, "p", "p", name, true));
      }
    }
#pragma warning restore CS0067
  }
}
