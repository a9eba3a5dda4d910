/*
 * Turns either an XML configuration file or parsed command-line options into a
 * ProfileConfiguration for the profiler host. The XML path reads the whole file, parses it and
 * lets the configuration fill itself from the root element, wrapping only XML parse errors. The
 * command-line path always builds a local-host configuration that starts measuring at once, then
 * sets either a standalone launch or an attach target. For attach, it asks a short-lived host for
 * the attachable processes to check the PID and pick a runtime. Both paths use the injected host
 * manager, and the logger reports attach failures.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.DataFlow;
using JetBrains.Profiler;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Configuration.HostParameters;
using JetBrains.Profiler.Configuration.Options;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Windows;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.Profiler.Windows.HostParameters;
using JetBrains.Profiler.Windows.Info;
using JetBrains.Profiler.Windows.Options;
using JetBrains.Util;


namespace JetBrains.dotTrace.ConsoleProfiler
{
  [ShellComponent]
  public class ConfigurationBuilder
  {
    private readonly ILogger myLogger;
    /// <summary>
    /// Passed to ReadFromXml and to HostUtil.CreateHost, so both configuration sources resolve
    /// hosts through the same manager.
    /// </summary>
    private readonly IHostManager myHostManager;

    public ConfigurationBuilder(ILogger logger, IHostManager hostManager)
    {
      myLogger = logger;
      myHostManager = hostManager;
    }

    public ProfileConfiguration BuildConfigurationFromXml([NotNull]FileSystemPath configFilename)
    {
      try
      {
        // The file is read into memory first, so XmlDocument loads from a MemoryStream rather than
        // from the file itself.
        var bytes = configFilename.ReadAllBytes();
        var document = new XmlDocument();
        using (var stream = new MemoryStream(bytes))
          document.Load(stream);
        var configuration = new ProfileConfiguration();
        configuration.ReadFromXml(myHostManager, document.DocumentElement);
        return configuration;
      }
      catch (XmlException ex)
      {
        // Only XmlException is wrapped. I/O errors from reading the file and errors thrown by
        // ReadFromXml propagate unchanged.
        throw new Exception("Invalid config file format:", ex);
      }
    }

    public ProfileConfiguration BuildConfigurationFromCommands(ProfileOptions.CommandLineMode commandLineModeOptions)
    {
      // The same parameters object goes into the configuration and, in attach mode, into the
      // temporary host that lists processes.
      var hostParameters = new LocalHostParameters();
      var configuration = new ProfileConfiguration
        {
          HostParameters = hostParameters,
          Info = new PerformanceInfo
            {
              StartImmediately = true,
              MeasureType = ToMeasureType(commandLineModeOptions.ProfileTypeOption)
            }
        };
      // Without use_api, CoreOptions keeps whatever ProfileConfiguration starts with.
      if (commandLineModeOptions.UseApi)
        configuration.CoreOptions = new CoreOptions {ControlKind = ControlKind.ApiControl};
      var standaloneArguments = commandLineModeOptions.StandaloneOption;
      var attachArguments = commandLineModeOptions.AttachOption;
      // Standalone is checked first. If neither target was parsed, the method throws "Invalid
      // command line".
      if (standaloneArguments != null)
      {
        // With no mask, filters stays null and ProfileChildProcesses is false. A mask such as
        // "worker*" gives one active include-by-name filter and turns child-process profiling
        // on.
        ProcessFilterArgument[] filters = null;
        if (standaloneArguments.ProfileProcessesMask != null)
          filters = new[] {new ProcessFilterArgument {Active = true, ProcessNameFilter = standaloneArguments.ProfileProcessesMask, Type = FilterType.IncludeByName}};
        configuration.Argument = new StandaloneArgument
          {
            FileName = standaloneArguments.Application.FullPath,
            Arguments = standaloneArguments.Arguments,
            WorkingDirectory = (standaloneArguments.WorkingDirectory ?? standaloneArguments.Application.Directory).FullPath,
            Scope = new ScopeArgument {ProcessFilters = filters},
            ProfileChildProcesses = filters != null
          };
      }
      else if (attachArguments != null)
      {
        var pid = attachArguments.Pid;
        // The host lives only for the Lifetimes.Using call, just long enough to ask for
        // attachable processes. ToList keeps the result so it can be both searched and printed.
        var processesToAttach = Lifetimes.Using(lifetime => HostUtil.CreateHost(hostParameters, lifetime, myHostManager).GetProcessesToAttach()).ToList();
        var process = processesToAttach.FirstOrDefault(p => p.ProcessId == pid);
        if (process == null)
        {
          // On a miss, every attachable PID and name is logged before NoConsoleOutputException
          // is thrown, because the reason has already been reported.
          myLogger.ErrorOuterWorld("Unable to find the process with the PID {0}: Maybe this is not a .NET process or administrative rights are required to attach to this process.", pid);
          myLogger.ErrorOuterWorld("Currently running processes:");
          foreach (var p in processesToAttach)
            myLogger.ErrorOuterWorld(string.Format("{0} - {1}\n", p.ProcessId, p.Name));
          throw new NoConsoleOutputException();
        }
        // When the process reports several runtimes, Max picks the highest version.
        configuration.Argument = new AttachArgument
          {
            ProcessId = attachArguments.Pid,
            RuntimeVersion = process.RuntimeVersions.Max()
          };
      }
      else
        throw new Exception("Invalid command line");
      return configuration;
    }

    private static MeasureType ToMeasureType(ProfileOptions.ProfileType profileType)
    {
      switch (profileType)
      {
        case ProfileOptions.ProfileType.Sampling:
          return MeasureType.Sampling;
        case ProfileOptions.ProfileType.Tracing:
          return MeasureType.Tracing;
        case ProfileOptions.ProfileType.LineByLine:
          return MeasureType.LineByLine;
        default:
          // Any ProfileType value beyond the three mapped ones throws.
          throw new ArgumentOutOfRangeException();
      }
    }
  }
}
