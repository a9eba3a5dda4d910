/*
 * Tests of the coverage runner's jobs that need no WPF, through its components as the shared
 * component container creates them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using JetBrains.Application;
using JetBrains.Application.BuildScript;
using JetBrains.Application.BuildScript.Solution;
using JetBrains.Application.Components;
using JetBrains.Application.Environment;
using JetBrains.Application.Install;
using JetBrains.Application.Install.InstallationData;
using JetBrains.DataFlow;
using JetBrains.dotCover.Core.ProfilerLauncher.Model;
using JetBrains.dotCover.Core.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.Presentation.ProfilerLauncher.Actions;
using JetBrains.dotCover.Presentation.SnapshotCore.Actions.Interface;
using JetBrains.dotCover.StandaloneRunner.BuildScript;
using JetBrains.dotCover.StandaloneRunner.Components;
using JetBrains.dotCover.StandaloneRunner.Startup;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.History;
using JetBrains.Util;
using JetBrains.Util.Logging;
using Xunit;

namespace CoverageRunnerTests
{
  public class CoverageRunnerTests
  {
    /// <summary>
    /// Listeners match this text with StartsWith, so a refusal message may carry more text after
    /// it.
    /// </summary>
    private const string Refusal = "The licence is not valid";

    /// <summary>
    /// Component types come only from these three assemblies, so a test container holds just the
    /// runner, the history and the snapshot-opening routine.
    /// </summary>
    private static readonly Assembly[] ourAssemblies =
    {
      typeof(WelcomeScreenManager).Assembly, typeof(HistoryManager).Assembly, typeof(OpenSnapshotRoutine).Assembly
    };

    /// <summary>
    /// The args become a host command line rooted at the current directory. That command line, the
    /// root logger and any extra instances are passed as ready-made objects next to the component
    /// types that load without WPF.
    /// </summary>
    private static ComponentContainer Container(Lifetime lifetime, string[] args, params object[] instances)
    {
      var commandLine = new HostCommandLine(FileSystemUtil.GetCurrentDirectory(), args);
      return new ComponentContainer(lifetime, ComponentContainer.ComponentTypes(ourAssemblies).Where(LoadsWithoutWpf),
        new object[] {commandLine, Logger.Root}.Concat(instances).ToArray());
    }

    /// <summary>
    /// Under Mono there is no WPF: a component with WPF fields or bases cannot load, and is left
    /// out. Asking whether a type is assignable loads it.
    /// </summary>
    private static bool LoadsWithoutWpf(Type type)
    {
      try
      {
        // The result is thrown away because only the load matters. Any exception other than
        // TypeLoadException is not caught and leaves the filter.
        typeof(IDisposable).IsAssignableFrom(type);
        return true;
      }
      catch (TypeLoadException)
      {
        return false;
      }
    }

    /// <summary>
    /// Each call makes a new configuration object, so two calls give two distinct instances; the
    /// history test relies on this to tell the first from the second.
    /// </summary>
    private static ICoverageConfiguration Coverage()
    {
      return new CoverageConfiguration(new ProfileConfiguration(), ConfigurationContext.ApplicationLauncher);
    }

    [Fact]
    public void HistoryGetsConfigurationsAndSnapshotsWithTheirFlags()
    {
      using (var lifetime = new TransientLifetime())
      {
        var container = Container(lifetime, new string[0]);
        var configurations = container.GetComponent<ICoverageConfigurationsHistory>();
        var snapshots = container.GetComponent<IOpenedSnapshotsHistory>();
        var first = Coverage();
        var second = Coverage();
        configurations.HandleConfigurationAdded(first);
        configurations.HandleConfigurationChanged(first, second);
        snapshots.HandleConfigurationSnapshotOpened(second, "/tmp/a.dcvr");
        snapshots.HandleSnapshotOpened("/tmp/b.dcvr");

        var history = container.GetComponent<IHistoryManager>();
        // Assert.Single both checks that there is exactly one entry and returns it.
        var entry = Assert.Single(history.Configurations);
        Assert.Same(second.Configuration, entry.Configuration);
        Assert.Equal(2, entry.Runs);
        // Only a.dcvr was opened with a configuration, so only it belongs to the entry; b.dcvr was
        // opened on its own.
        Assert.Equal(new[] {"/tmp/a.dcvr"}, entry.Snapshots.Select(path => path.FullPath));
        // a.dcvr was opened before b.dcvr, yet b comes first, so the history lists snapshots
        // newest first.
        Assert.Equal(new[] {"/tmp/b.dcvr", "/tmp/a.dcvr"}, history.Snapshots.Select(path => path.FullPath));
      }
    }

    [Fact]
    public void StartupWithAnExistingFileStopsAtTheLicenceCheck()
    {
      // Clearing the thread's synchronization context keeps the startup from relying on one left
      // on this thread by earlier code.
      SynchronizationContext.SetSynchronizationContext(null);
      using (var lifetime = new TransientLifetime())
      using (var refused = new ManualResetEventSlim())
      {
        Logger.AddListener(lifetime, new Listener(message =>
        {
          if (message.StartsWith(Refusal))
            refused.Set();
        }));
        // Path.GetTempFileName creates an empty file, so the single argument names a file that
        // exists.
        var container = Container(lifetime, new[] {Path.GetTempFileName()});
        container.GetComponent<StandaloneRunnerInitializer>();

        // The refusal is awaited for up to 10 seconds rather than checked at once, since it may be
        // logged after GetComponent returns.
        Assert.True(refused.Wait(TimeSpan.FromSeconds(10)));
        // The short pause leaves time for anything the startup might still do after the refusal,
        // so the empty history shows the file was never recorded.
        Thread.Sleep(200);
        Assert.Empty(container.GetComponent<IHistoryManager>().Snapshots);
      }
    }

    [Fact]
    public void WelcomeScreenActionsStopAtTheLicenceCheck()
    {
      // A plain counter with no wait: the count of 4 is checked right after the calls, so each of
      // the four actions must log its refusal before it returns.
      var refusals = 0;
      using (var lifetime = new TransientLifetime())
      {
        Logger.AddListener(lifetime, new Listener(message =>
        {
          if (message.StartsWith(Refusal))
            refusals++;
        }));
        var container = Container(lifetime, new string[0]);
        var welcome = container.GetComponent<WelcomeScreenManager>();
        var configuration = new ProfileConfiguration();
        welcome.LaunchNewProfile(null);
        welcome.EditAndLaunchProfile(configuration);
        welcome.Profile(configuration);
        // Even an existing snapshot file with a configuration must be refused before anything
        // reaches the history, which the two Assert.Empty checks confirm.
        welcome.Open(FileSystemPath.Parse(Path.GetTempFileName()), configuration);

        Assert.Equal(4, refusals);
        var history = container.GetComponent<IHistoryManager>();
        Assert.Empty(history.Configurations);
        Assert.Empty(history.Snapshots);
      }
    }

    [Fact]
    public void ExitRequestsShutdownWithoutError()
    {
      using (var lifetime = new TransientLifetime())
      {
        var requests = Container(lifetime, new string[0]).GetComponent<ApplicationShutdownRequests>();
        var statuses = new List<ApplicationShutdownRequests.ShutdownErrorStatus>();
        requests.ShutdownRequests.Advise(lifetime, statuses.Add);
        // The action is given nulls for its first two arguments and the requests component as its
        // third. Exactly one shutdown request with NoError is expected.
        new ExitApplicationAction().Execute(null, null, requests);

        Assert.Equal(ApplicationShutdownRequests.ShutdownErrorStatus.NoError, Assert.Single(statuses));
      }
    }

    [Fact]
    public void BuildStepsDescribeThePackageAndTheInstallation()
    {
      // GetArtifacts must yield exactly one package specification for the product home artifact.
      var specification = Assert.Single(StandalonePackageSpecification.GetArtifacts(new ProductHomeDirArtifact()));
      Assert.Equal(Path.Combine("dotCover", "Standalone"), specification.SubplatformName.RelativePath.ToString());
      Assert.Equal("dotCover", specification.Metadata.ProductInfo.ProductTechnicalName);
      Assert.Equal(StandalonePackageSpecification.Icon, specification.Metadata.ProductInfo.Icon);
      Assert.Equal("dotCover", specification.Metadata.Spec.HostName);
      Assert.Empty(specification.Metadata.ZoningSpec.Activates);

      InstalledFolder[] folders;
      InstalledRegistryKey[] keys;
      InstalledRegistryValue[] values;
      // The returned collection must be empty; the folders, keys and values come back through the
      // out parameters.
      Assert.Empty(StandaloneRunnerInstaller.PrepareInstallerData(out folders, out keys, out values));
      var folder = Assert.Single(folders);
      Assert.Equal("CoverageRunner.exe", folder.Name);
      var link = Assert.Single(folder.Files);
      Assert.Equal("JetBrains dotCover 10.lnk", link.Name);
      Assert.Equal(InstallationTargetDirRoot.CommonStartMenu, link.Root);
      Assert.Equal("CoverageRunner.exe", link.Target);
      const string classes = @"HKEY_CURRENT_USER\Software\Classes\";
      // The open command quotes the runner's path under $(LocalAppData) and then "%1", the file
      // the shell hands over; for example it reads "$(LocalAppData)/CoverageRunner.exe" "%1", with
      // the platform's separator.
      var command = string.Format("\"{0}\" \"%1\"", Path.Combine("$(LocalAppData)", "CoverageRunner.exe"));
      // The .dcvr extension points at CoverageRunner.exe.dcvr, whose shell\open\command key holds
      // the command above.
      Assert.Contains(values, value => value.KeyPath == classes + ".dcvr" && value.Value == "CoverageRunner.exe.dcvr");
      Assert.Contains(values, value => value.KeyPath == classes + @"CoverageRunner.exe.dcvr\shell\open\command" && value.Value == command);
      // There is exactly one registry key per value, in the same order.
      Assert.Equal(values.Select(value => value.KeyPath), keys.Select(key => key.Path));
    }

    [Fact]
    public void LicensedEntityGuidFollowsThePackageVersion()
    {
      // Each call builds its own container around a package versioned 10.0.patch.0 with the given
      // assembly and reads the licensed entity's ProductGuid from it.
      Func<Assembly, int, string> guid = (assembly, patch) =>
      {
        var package = new ApplicationPackageArtifact("runner", new JetSemanticVersion(10, 0, patch, 0, null), new[] {assembly});
        using (var lifetime = new TransientLifetime())
          return Container(lifetime, new string[0], package).GetComponent<StandaloneRunnerLicensedEntity>().ProductGuid;
      };
      var runner = typeof(WelcomeScreenManager).Assembly;
      Assert.Equal(guid(runner, 3), guid(runner, 3));
      // The same patch gives the same guid, and patch 3 against patch 4 gives different guids.
      Assert.NotEqual(guid(runner, 3), guid(runner, 4));
      // The history assembly cannot serve as the runner's package. The ApplicationException
      // reaches the test wrapped in TargetInvocationException, as reflection-made calls wrap what
      // they throw, so the inner exception is checked.
      var error = Assert.Throws<TargetInvocationException>(() => guid(typeof(HistoryManager).Assembly, 3));
      Assert.IsType<ApplicationException>(error.InnerException);
    }

    [Fact]
    public void LogFileKeyTurnsFileLoggingOn()
    {
      // A new directory with a unique name starts empty, so any file found in it comes from the
      // logger.
      var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
      // Without /LogFile, an INFO message must leave the directory without files.
      StandaloneRunnerLoggerInitializer.Initialize(new HostCommandLine(FileSystemPath.Parse(directory), new[] {"/LogLevel=INFO"}));
      Logger.Root.LogMessage(LoggingLevel.INFO, "before the log file");
      Assert.Empty(Directory.GetFiles(directory));

      // /LogFile=run.log lands in the command line's directory. After this second Initialize, the
      // INFO line is written and the VERBOSE line is filtered out, and the message logged before
      // file logging began is absent.
      StandaloneRunnerLoggerInitializer.Initialize(new HostCommandLine(FileSystemPath.Parse(directory), new[] {"/LogFile=run.log", "/LogLevel=INFO"}));
      Logger.Root.LogMessage(LoggingLevel.INFO, "an info line");
      Logger.Root.LogMessage(LoggingLevel.VERBOSE, "a verbose line");
      var log = File.ReadAllText(Path.Combine(directory, "run.log"));
      Assert.Contains("an info line", log);
      Assert.DoesNotContain("a verbose line", log);
      Assert.DoesNotContain("before the log file", log);
    }

    /// <summary>
    /// The listener hands every message to the callback whatever its level.
    /// </summary>
    private class Listener : ILogListener
    {
      private readonly Action<string> myOnMessage;

      public Listener(Action<string> onMessage)
      {
        myOnMessage = onMessage;
      }

      public void Log(LoggingLevel level, string message)
      {
        myOnMessage(message);
      }
    }
  }
}
