/*
 * Stand-in for the coverage product's configuration model and its launch routines, as the
 * coverage runner's welcome screen, start-up and history use them: coverage configurations, the
 * cover, cover-application and configurator routines, the history interfaces the runner
 * implements, and the profiler history manager, which keeps configurations and snapshots in
 * memory. Coverage analysis itself is not part of this build: running a configuration is reported
 * in the log and goes no further.
 */
using System.Collections.Generic;
using JetBrains.Application;
using JetBrains.dotCover.Core.ProfilerLauncher.Model;
using JetBrains.dotCover.Core.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.Presentation.ProfilerLauncher.Actions;
using JetBrains.dotCover.Workspace.SnapshotCore.Model.Interface;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Factories;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotCover.Core.ProfilerLauncher.Model.Interface
{
  public enum ConfigurationContext
  {
    ApplicationLauncher
  }

  public interface ICoverageConfiguration
  {
    ProfileConfiguration Configuration { get; }
    ConfigurationContext Context { get; }
  }

  /// <summary>
  /// The history keeps the profile configuration under a coverage configuration.
  /// </summary>
  public interface IRawConfigurationConverter
  {
    ProfileConfiguration Convert(ICoverageConfiguration configuration);
  }

  [ShellComponent]
  public class RawConfigurationConverter : IRawConfigurationConverter
  {
    public ProfileConfiguration Convert(ICoverageConfiguration configuration)
    {
      return configuration.Configuration;
    }
  }
}

namespace JetBrains.dotCover.Core.ProfilerLauncher.Model
{
  public class CoverageConfiguration : ICoverageConfiguration
  {
    public CoverageConfiguration(ProfileConfiguration configuration, ConfigurationContext context)
    {
      Configuration = configuration;
      Context = context;
    }

    public ProfileConfiguration Configuration { get; private set; }
    public ConfigurationContext Context { get; private set; }
  }
}

namespace JetBrains.dotCover.Presentation.ProfilerLauncher.Actions
{
  public interface ICoverageConfigurationsHistory
  {
    void HandleConfigurationAdded(ICoverageConfiguration configuration);
    void HandleConfigurationChanged(ICoverageConfiguration configuration, ICoverageConfiguration newConfiguration);
  }

  public interface IConfiguratorFacade
  {
    ICoverageConfiguration EditConfiguration(ICoverageConfiguration configuration, ConfigurationContext context);
  }

  public interface ICoverRoutine
  {
    void RunConfiguration(ICoverageConfiguration configuration);
  }

  public interface ICoverApplicationRoutine
  {
    void CoverApplication(ICoverageConfiguration configuration);
  }

  /// <summary>
  /// There is no configurator window here: the configuration comes back unchanged, in the context
  /// asked for.
  /// </summary>
  [ShellComponent]
  public class ConfiguratorFacade : IConfiguratorFacade
  {
    public ICoverageConfiguration EditConfiguration(ICoverageConfiguration configuration, ConfigurationContext context)
    {
      return new CoverageConfiguration(configuration.Configuration, context);
    }
  }

  [ShellComponent]
  public class CoverRoutine : ICoverRoutine
  {
    public void RunConfiguration(ICoverageConfiguration configuration)
    {
      Logger.Root.LogMessage(LoggingLevel.WARN, "Coverage analysis is not part of this build; the configuration is not run");
    }
  }

  /// <summary>
  /// A new configuration (an empty one when none is given) goes through the configurator; what
  /// it returns is added to the history and run.
  /// </summary>
  [ShellComponent]
  public class CoverApplicationRoutine : ICoverApplicationRoutine
  {
    private readonly IConfiguratorFacade myConfigurator;
    private readonly ICoverRoutine myCoverRoutine;
    private readonly ICoverageConfigurationsHistory myHistory;

    public CoverApplicationRoutine(IConfiguratorFacade configurator, ICoverRoutine coverRoutine, ICoverageConfigurationsHistory history)
    {
      myConfigurator = configurator;
      myCoverRoutine = coverRoutine;
      myHistory = history;
    }

    public void CoverApplication(ICoverageConfiguration configuration)
    {
      var initial = configuration ?? new CoverageConfiguration(new ProfileConfiguration(), ConfigurationContext.ApplicationLauncher);
      var edited = myConfigurator.EditConfiguration(initial, ConfigurationContext.ApplicationLauncher);
      if (edited == null)
        return;
      myHistory.HandleConfigurationAdded(edited);
      myCoverRoutine.RunConfiguration(edited);
    }
  }
}

namespace JetBrains.dotCover.Presentation.SnapshotCore.Actions.Interface
{
  public interface IOpenedSnapshotsHistory
  {
    void HandleConfigurationSnapshotOpened(ICoverageConfiguration configuration, string snapshot);
    void HandleSnapshotOpened(string snapshot);
  }

  public interface IOpenSnapshotRoutine
  {
    void OpenSnapshot();
    void OpenSnapshot(string snapshot, SnapshotPersistenceState state, ICoverageConfiguration configuration);
  }
}

namespace JetBrains.dotCover.Workspace.SnapshotCore.Model.Interface
{
  public enum SnapshotPersistenceState
  {
    UnsavedDocument,
    WaitingPersistence
  }
}

namespace JetBrains.Profiler
{
  public enum ProfileMode
  {
    Profile
  }
}

namespace JetBrains.Profiler.Factories
{
  public interface IArgumentFactory
  {
    IArgument CreateEmpty();
  }

  public class ProfileGroup
  {
    public ProfileGroup(string name, IArgumentFactory argumentFactory)
    {
      Name = name;
      ArgumentFactory = argumentFactory;
    }

    public string Name { get; private set; }
    public IArgumentFactory ArgumentFactory { get; private set; }
  }
}

namespace JetBrains.Profiler.HistoryUI.ViewModel
{
  public interface IWelcomeScreenActionsExecutor
  {
    void LaunchNewProfile(ProfileGroup group);
    void EditAndLaunchProfile(ProfileConfiguration configuration);
    void Profile(ProfileConfiguration configuration);
    void Open(FileSystemPath path, ProfileConfiguration configuration);
  }
}

namespace JetBrains.Profiler.History
{
  [System.Flags]
  public enum UpdateConfigurationFlags
  {
    UpdateConfiguration = 1,
    UpdateRunStatistics = 2
  }

  [System.Flags]
  public enum UpdateSnapshotFlags
  {
    UpdateSnapshotHistory = 1,
    UpdateSnapshotStatistics = 2
  }

  public class HistoryConfiguration
  {
    public HistoryConfiguration()
    {
      Snapshots = new List<FileSystemPath>();
    }

    public ProfileConfiguration Configuration { get; set; }
    public int Runs { get; set; }
    public IList<FileSystemPath> Snapshots { get; private set; }
  }

  public interface IHistoryManager
  {
    IList<HistoryConfiguration> Configurations { get; }
    IList<FileSystemPath> Snapshots { get; }
    void UpdateConfiguartion(ProfileConfiguration configuration, ProfileConfiguration newConfiguration, UpdateConfigurationFlags flags);
    void UpdateSnapshot(FileSystemPath oldSnapshot, FileSystemPath snapshot, UpdateSnapshotFlags flags, ProfileConfiguration configuration);
  }

  /// <summary>
  /// Newest first. A configuration is found by reference; a snapshot replaces the old one given,
  /// or an equal one, and moves to the top.
  /// </summary>
  [ShellComponent]
  public class HistoryManager : IHistoryManager
  {
    public HistoryManager()
    {
      Configurations = new List<HistoryConfiguration>();
      Snapshots = new List<FileSystemPath>();
    }

    public IList<HistoryConfiguration> Configurations { get; private set; }
    public IList<FileSystemPath> Snapshots { get; private set; }

    public void UpdateConfiguartion(ProfileConfiguration configuration, ProfileConfiguration newConfiguration, UpdateConfigurationFlags flags)
    {
      var entry = Find(configuration);
      if (entry == null)
      {
        if ((flags & UpdateConfigurationFlags.UpdateConfiguration) == 0)
          return;
        entry = new HistoryConfiguration();
        Configurations.Insert(0, entry);
      }
      if ((flags & UpdateConfigurationFlags.UpdateConfiguration) != 0)
        entry.Configuration = newConfiguration;
      if ((flags & UpdateConfigurationFlags.UpdateRunStatistics) != 0)
        entry.Runs++;
    }

    public void UpdateSnapshot(FileSystemPath oldSnapshot, FileSystemPath snapshot, UpdateSnapshotFlags flags, ProfileConfiguration configuration)
    {
      if ((flags & UpdateSnapshotFlags.UpdateSnapshotHistory) != 0)
      {
        if (oldSnapshot != null)
          Snapshots.Remove(oldSnapshot);
        Snapshots.Remove(snapshot);
        Snapshots.Insert(0, snapshot);
      }
      var entry = Find(configuration);
      if ((flags & UpdateSnapshotFlags.UpdateSnapshotStatistics) != 0 && entry != null)
        entry.Snapshots.Add(snapshot);
    }

    private HistoryConfiguration Find(ProfileConfiguration configuration)
    {
      foreach (var entry in Configurations)
        if (entry.Configuration == configuration)
          return entry;
      return null;
    }
  }
}
