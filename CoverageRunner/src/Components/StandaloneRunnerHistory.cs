/*
 * Records coverage configurations and opened snapshots in the shared profiler history. One shell
 * component implements both history interfaces. It converts each coverage configuration to the raw
 * form the history manager takes and forwards every event straight to IHistoryManager. It keeps no
 * state of its own beyond the two injected services.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.dotCover.Core.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.Presentation.ProfilerLauncher.Actions;
using JetBrains.dotCover.Presentation.SnapshotCore.Actions.Interface;
using JetBrains.Profiler.History;
using JetBrains.Util;

namespace JetBrains.dotCover.StandaloneRunner.Components
{
  [ShellComponent]
  class StandaloneRunnerHistory : ICoverageConfigurationsHistory,
    IOpenedSnapshotsHistory
  {
    private readonly IHistoryManager myHistoryManager;
    private readonly IRawConfigurationConverter myConverter;

    public StandaloneRunnerHistory(
      [NotNull] IHistoryManager historyManager, [NotNull] IRawConfigurationConverter converter)
    {
      if (historyManager == null)
      {
        throw new ArgumentNullException("historyManager");
      }

      if (converter == null)
      {
        throw new ArgumentNullException("converter");
      }

      myHistoryManager = historyManager;
      myConverter = converter;
    }

    /// <summary>
    /// The configuration is converted twice, and the results go in as both the old and the new
    /// value. The configuration and run-statistics flags are the same ones a change uses.
    /// </summary>
    public void HandleConfigurationAdded(ICoverageConfiguration configuration)
    {
      myHistoryManager.UpdateConfiguartion(
        myConverter.Convert(configuration),
        myConverter.Convert(configuration), UpdateConfigurationFlags.UpdateConfiguration | UpdateConfigurationFlags.UpdateRunStatistics);
    }

    /// <summary>
    /// Unlike the added case, the old and new configurations each get their own conversion.
    /// </summary>
    public void HandleConfigurationChanged(
      ICoverageConfiguration configuration, ICoverageConfiguration newConfiguration)
    {
      myHistoryManager.UpdateConfiguartion(
        myConverter.Convert(configuration),
        myConverter.Convert(newConfiguration), UpdateConfigurationFlags.UpdateConfiguration | UpdateConfigurationFlags.UpdateRunStatistics);
    }

    /// <summary>
    /// The snapshot string is parsed into a FileSystemPath, and the first argument is always null
    /// here. The converted configuration is passed along, and snapshot statistics are requested
    /// alongside the history update.
    /// </summary>
    public void HandleConfigurationSnapshotOpened(
      ICoverageConfiguration configuration, string snapshot)
    {
      myHistoryManager.UpdateSnapshot(
        null, FileSystemPath.Parse(snapshot), 
        UpdateSnapshotFlags.UpdateSnapshotHistory | UpdateSnapshotFlags.UpdateSnapshotStatistics,
        myConverter.Convert(configuration));
    }

    /// <summary>
    /// A snapshot opened without a configuration passes null for it and sets only the history flag,
    /// so no snapshot statistics are requested.
    /// </summary>
    public void HandleSnapshotOpened(string snapshot)
    {
      myHistoryManager.UpdateSnapshot(
        null, FileSystemPath.Parse(snapshot), UpdateSnapshotFlags.UpdateSnapshotHistory, null);
    }
  }
}
