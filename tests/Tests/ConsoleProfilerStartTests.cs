/*
 * The console profiler's start through its own Main, as the console host runs it: the help key
 * prints the greeting, option groups and examples; an unknown option prints the reason and the
 * help and fails. Run also serves the profiling tests, which capture the console the same way.
 */
using System;
using System.IO;
using Xunit;
using ProgramMain = JetBrains.dotTrace.ConsoleProfiler.Descriptors.Program;

namespace Tests
{
  /// <summary>
  /// Tests that write to the console or read the static logger's error count run in this
  /// collection, alone.
  /// </summary>
  [CollectionDefinition("Console", DisableParallelization = true)]
  public class ConsoleCollection
  {
  }

  [Collection("Console")]
  public class ConsoleProfilerStartTests
  {
    internal static int Run(string[] args, out string output, out string errors)
    {
      var oldOut = Console.Out;
      var oldError = Console.Error;
      var outWriter = new StringWriter();
      var errorWriter = new StringWriter();
      Console.SetOut(outWriter);
      Console.SetError(errorWriter);
      try
      {
        return ProgramMain.Main(args);
      }
      finally
      {
        Console.SetOut(oldOut);
        Console.SetError(oldError);
        output = outWriter.ToString();
        errors = errorWriter.ToString();
      }
    }

    [Fact]
    public void HelpKeyPrintsGreetingGroupsOptionsAndExamples()
    {
      string output;
      string errors;
      Assert.Equal(0, Run(new[] {"/?"}, out output, out errors));
      Assert.StartsWith("Console Profiler ", output);
      Assert.Contains("One of config_source: profiling configuration source", output);
      Assert.Contains("One of profiling_target: application to be profiled", output);
      Assert.Contains("/profiling_type=<profiling_type>  sampling (Default), tracing, linebyline (default: Sampling)", output);
      Assert.Contains("/pid=<PID>  ID of the profiled process (required)", output);
      Assert.Contains("<config_path>  path to configuration file (required) (must exist)", output);
      Assert.Contains("Example (use profiling configuration from XML file):" + Environment.NewLine + "  configuration.xml snapshot.dtp /transparent_exit_code", output);
      Assert.Equal("", errors);
    }

    [Fact]
    public void UnknownOptionPrintsReasonAndHelpAndFails()
    {
      string output;
      string errors;
      Assert.Equal(-1, Run(new[] {"/pid=1", "/bogus", "snapshot.dtp"}, out output, out errors));
      Assert.Contains("Usage:", output);
      Assert.Equal("Unknown option /bogus", errors.Trim());
    }
  }
}
