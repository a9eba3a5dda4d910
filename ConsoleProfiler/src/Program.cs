/*
 * Declares the command-line interface through attribute-annotated option classes that tell the
 * parser option names, positions, help text, defaults and groups. The top-level config_source
 * group chooses between command-line mode and XML mode. Inside command-line mode, the
 * profiling_target group chooses between launching an application and attaching by PID.
 * ConfigurationBuilder treats a group field left null as not chosen. The file also adds a bounded
 * wait for a host profile to finish and an exception that marks errors already reported to the
 * user.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.BuildScript.Application;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.DataContext;
using JetBrains.Application.Environment;
using JetBrains.Application.Environment.HostParameters;
using JetBrains.Application.Parts;
using JetBrains.Application.Progress;
using JetBrains.Common.Util;
using JetBrains.Common.Util.Shell;
using JetBrains.Common.Util.Shell.CommanLineParser;
using JetBrains.DataFlow;
using JetBrains.Profiler;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Configuration.HostParameters;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Launcher;
using JetBrains.Profiler.Profile;
using JetBrains.Profiler.Snapshot;
using JetBrains.Profiler.Windows;
using JetBrains.Profiler.Windows.HostParameters;
using JetBrains.Profiler.Windows.Info;
using JetBrains.Threading;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotTrace.ConsoleProfiler
{
  /// <summary>
  /// The ExampleHelpInfo entries show sample command lines in the help output.
  /// </summary>
  [HelpKeys]
  [ExampleHelpInfo("Example (profile standalone app):", "/app=<path_to_executable> /profiling_type=tracing snapshot.dtp", 0)]
  [ExampleHelpInfo("Example (profile already running process using sample mode):", "/pid=<pid> /timeout=15 snapshot.dtp", 0)]
  [ExampleHelpInfo("Example (use profiling configuration from XML file):", "configuration.xml snapshot.dtp /transparent_exit_code", 0)]
  public class ProfileOptions
  {
    public enum ProfileType
    {
      Sampling,
      Tracing,
      LineByLine
    }

    public class CommandLineMode
    {
      /// <summary>
      /// Shares the group id with AttachOption, so the two are alternatives. Only the chosen one is
      /// filled.
      /// </summary>
      [RequiredImplicitGroup("profiling_target", "profile a standalone application.", "app", GroupIdDescription = "application to be profiled: either a standalone app or a running process. ")]
      public Standalone StandaloneOption;

      [RequiredImplicitGroup("profiling_target", "profile an already running process.", null)]
      public Attach AttachOption;

      /// <summary>
      /// Sampling is used when /profiling_type is absent.
      /// </summary>
      [EnumOption("profiling_type", "sampling (Default), tracing, linebyline", ParamValueDescription = "profiling_type", DefaultValue = ProfileType.Sampling)]
      public ProfileType ProfileTypeOption;

      /// <summary>
      /// Positional argument 0 in command-line mode.
      /// </summary>
      [StringOption(0, "snapshot_path", "path to the directory (or file) where performance snapshots must be saved", Required = true)]
      public readonly string StoreSnapshotLocation;

      [BoolOption("use_api", "control profiling session through API")]
      public readonly bool UseApi;
    }

    public class XmlMode
    {
      /// <summary>
      /// The parser requires this file to exist. It is positional argument 0, so "configuration.xml
      /// snapshot.dtp" sets both fields.
      /// </summary>
      [FileSystemPathOption(0, "config_path", "path to configuration file", FileExistence = FileSystemPathBaseAttribute.Existence.ShouldExist, Required = true)]
      public readonly FileSystemPath ConfigPath;

      /// <summary>
      /// Positional argument 1 here, after the configuration path.
      /// </summary>
      [StringOption(1, "snapshot_path", "path to the directory (or file) where performance snapshots must be saved", Required = true)]
      public readonly string StoreSnapshotLocation;
    }

    public class Standalone
    {
      [FileSystemPathOption("app", "path to the profiled executable", ParamValueDescription = "exe_path", FileExistence = FileSystemPathBaseAttribute.Existence.ShouldExist, Required = true)]
      public readonly FileSystemPath Application;

      [StringOption("args", "arguments for the profiled app", ParamValueDescription = "app_arguments")]
      public readonly string Arguments;

      /// <summary>
      /// May name a directory. When omitted, ConfigurationBuilder uses the executable's directory.
      /// </summary>
      [FileSystemPathOption("work_dir", "path to the app working directory", ParamValueDescription = "path_to_working_directory", FileExistence = FileSystemPathBaseAttribute.Existence.MayBeDirectory)]
      public readonly FileSystemPath WorkingDirectory;

      /// <summary>
      /// Any value here creates an include-by-name filter and enables child-process profiling.
      /// </summary>
      [StringOption("child_process_filter", "mask for processes you want to profile (* wildcard is supported). By default, only the first started process is profiled", ParamValueDescription = "mask")]
      public readonly string ProfileProcessesMask;
    }

    public class Attach
    {
      [IntOption("pid", "ID of the profiled process", ParamValueDescription = "PID", Required = true)]
      public readonly int Pid;
    }

    /// <summary>
    /// Shares the group id with XmlModeOption, making the configuration source one or the other.
    /// </summary>
    [RequiredImplicitGroup("config_source", "take profiling configuration from command-line arguments.", "profiling", GroupIdDescription = "profiling configuration source: either XML file or command-line arguments. See details below.")]
    public readonly CommandLineMode CommandLineModeOptions;

    [RequiredImplicitGroup("config_source", "take profiling configuration from an XML file (can be created with the Configuration2Xml tool).", null)]
    public readonly XmlMode XmlModeOption;

    /// <summary>
    /// Given in seconds. 0, the default, means no timeout.
    /// </summary>
    [IntOption("timeout", "maximal profiling session time in seconds. Once the session ends, the profiler automatically takes a performance snapshot. 0 or no timeout parameter disables finishing session by timeout.", ParamValueDescription = "timeout_in_sec")]
    public readonly int TakeSnapshotTimeout;

    [BoolOption("transparent_exit_code", "return exit code of the profiled app. If profiling fails, the profiler returns -1.")]
    public readonly bool TransparentExitCodeOption;

    /// <summary>
    /// Registered with an empty help text.
    /// </summary>
    [BoolOption("debug_loging", "")]
    public readonly bool DebugLogging;
  }

  internal static class HostProfileExtensions
  {
    /// <summary>
    /// The negated Finished property is created under a transient lifetime that ends when the wait
    /// returns, so it lasts only for this call. The result of JetDispatcher.Run with the given
    /// timeout is returned as is.
    /// </summary>
    public static bool WaitForFinished([NotNull] this IHostProfile hostProfile, TimeSpan timeout)
    {
      using (var transientLifetime = new TransientLifetime())
      {
        return JetDispatcher.Run(hostProfile.Finished.CreateNot(transientLifetime), timeout, false);
      }
    }
  }

  /// <summary>
  /// Carries no message. ConfigurationBuilder throws it after the user-facing errors are already
  /// logged.
  /// </summary>
  class NoConsoleOutputException : Exception
  {
  }
}
