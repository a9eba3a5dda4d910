/*
 * Builds and runs the application host on a console engine, loading packages from the folder of
 * the executing assembly. The host runs inside the console profiler environment zone with a custom
 * greeting. The exit code comes from the exit-code mix-in when it is nonzero; otherwise it is 1 if
 * the run verdict has errors and 0 if not.
 */
using System;
using System.Reflection;
using JetBrains.Application.BuildScript;
using JetBrains.Application.BuildScript.Application;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.Environment;
using JetBrains.Application.Environment.HostParameters;
using JetBrains.Common.Util;
using JetBrains.Common.Util.Shell;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotTrace.ConsoleProfiler.Descriptors
{
  public static class Program
  {
    [STAThread]
    public static int Main(string[] args)
    {
      var mixIn = new ConsoleHelpers.ExitCodeMixIn();
      var verdict = JetHostItems.CreateAndRun(
        JetHost.New
        .OnConsoleEngine(args)
        .OnPackagesInFlatFolder(Lazy.Of(() => new ProductBinariesDirArtifact(Assembly.GetExecutingAssembly().GetPath().Directory)))
        .Hosted(HostInfo.CreateForCurrentWave("ConsoleProfiler"), LogSubconfiguration.Generic)
        .InEnvironmentZone<IConsoleProfilerEnvZone>()
        .CustomConsoleGreeting(()=>
        {
          // Falls back to this assembly when there is no entry assembly.
          var assembly = Assembly.GetEntryAssembly() ?? typeof(Program).Assembly;
          // The greeting shows the marketing name and semantic version read from the assembly's
          // custom build properties.
          return string.Format("Console Profiler {0} build {1} Copyright (C) 2011-2015 Northwind Labs Ltd.", assembly.GetAssemblyCustomBuildProperty_WaveMarketingName(),
            assembly.GetAssemblyCustomBuildProperty_SemanticVersion());
        })
        .CustomAdd(mixIn)
        );
      // A nonzero mix-in code wins even when the verdict also has errors. For example, a mix-in
      // code of 3 returns 3, not 1.
      if (mixIn.ExitCode != 0)
        return mixIn.ExitCode;
      return verdict.IsWithErrors() ? 1 : 0;
    }
  }
}
