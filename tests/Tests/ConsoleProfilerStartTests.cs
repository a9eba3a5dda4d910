using System;
using System.IO;
using JetBrains.Application;
using JetBrains.Common.Util.Shell.CommanLineParser;
using JetBrains.dotTrace.ConsoleProfiler;
using JetBrains.Util;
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
  public class ConsoleProfilerStartTests : IDisposable
  {
    private readonly string myDirectory = Directory.CreateTempSubdirectory("cp-start").FullName;

    public void Dispose()
    {
      Directory.Delete(myDirectory, true);
    }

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

    private ProfileOptions Parse(params string[] args)
    {
      return CommandLineParser.Parse<ProfileOptions>(new HostCommandLine(FileSystemPath.Parse(myDirectory), args), false);
    }

    private string NewFile(string name)
    {
      var path = Path.Combine(myDirectory, name);
      File.WriteAllText(path, "");
      return path;
    }

    [Fact]
    public void HelpKeyPrintsGreetingGroupsOptionsAndExamples()
    {
      string output, errors;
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
      string output, errors;
      Assert.Equal(-1, Run(new[] {"/pid=1", "/bogus", "snapshot.dtp"}, out output, out errors));
      Assert.Contains("Usage:", output);
      Assert.Equal("Unknown option /bogus", errors.Trim());
    }

    [Fact]
    public void StandaloneExampleChoosesCommandLineModeWithTracing()
    {
      var app = NewFile("app");
      var options = Parse("/app=" + app, "/profiling_type=tracing", "snapshot.dtp");
      Assert.Null(options.XmlModeOption);
      var mode = options.CommandLineModeOptions;
      Assert.Null(mode.AttachOption);
      Assert.Equal(app, mode.StandaloneOption.Application.FullPath);
      Assert.Null(mode.StandaloneOption.WorkingDirectory);
      Assert.Equal(ProfileOptions.ProfileType.Tracing, mode.ProfileTypeOption);
      Assert.Equal("snapshot.dtp", mode.StoreSnapshotLocation);
    }

    [Fact]
    public void AttachExampleTakesPidTimeoutAndAbsoluteSnapshotPath()
    {
      // An absolute path starts with '/' but names no option, so it stays positional.
      var options = Parse("/pid=4242", "/timeout=15", "/tmp/snapshot.dtp");
      var mode = options.CommandLineModeOptions;
      Assert.Null(mode.StandaloneOption);
      Assert.Equal(4242, mode.AttachOption.Pid);
      Assert.Equal(ProfileOptions.ProfileType.Sampling, mode.ProfileTypeOption);
      Assert.Equal("/tmp/snapshot.dtp", mode.StoreSnapshotLocation);
      Assert.Equal(15, options.TakeSnapshotTimeout);
      Assert.False(options.TransparentExitCodeOption);
    }

    [Fact]
    public void XmlExampleResolvesConfigFromStartupDirectory()
    {
      var config = NewFile("configuration.xml");
      var options = Parse("configuration.xml", "snapshot.dtp", "/transparent_exit_code");
      Assert.Null(options.CommandLineModeOptions);
      Assert.Equal(config, options.XmlModeOption.ConfigPath.FullPath);
      Assert.Equal("snapshot.dtp", options.XmlModeOption.StoreSnapshotLocation);
      Assert.True(options.TransparentExitCodeOption);
      Assert.Throws<CommandLineParserException>(() => Parse("missing.xml", "snapshot.dtp"));
    }
  }
}
