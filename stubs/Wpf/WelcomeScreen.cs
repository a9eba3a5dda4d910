/*
 * Stand-in for the profiler's welcome screen and the coverage product's open-snapshot routine, as
 * the coverage runner uses them. The screen shows its texts, a launch button per profile group
 * (one without a group when none is given), an open button, and the recent configurations and
 * snapshots of the history; each button calls the screen's actions executor.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using JetBrains.Application;
using JetBrains.DataFlow;
using JetBrains.dotCover.Core.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.Workspace.SnapshotCore.Model.Interface;
using JetBrains.Profiler;
using JetBrains.Profiler.Factories;
using JetBrains.Profiler.History;
using JetBrains.Profiler.HistoryUI.ViewModel;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Profiler.HistoryUI.ViewModel
{
  /// <summary>
  /// Builds the welcome screen in code: each time the control's DataContext changes to a
  /// WelcomeScreenVM, it replaces its whole content with a scrolling panel made from the view
  /// model's texts, groups and history, trimmed to MaxConfigurations and MaxSnapshots. Opening a
  /// snapshot checks that the file exists, logs an error and stops when it does not, and otherwise
  /// records the path in the opened-snapshots history, with the configuration when one is given.
  /// </summary>
  public class WelcomeData
  {
    public WelcomeData(ImageSource logo, string header, string title, string label, string belowScreenLabel, TextAlignment alignment)
    {
      Logo = logo;
      Header = header;
      Title = title;
      Label = label;
      BelowScreenLabel = belowScreenLabel;
      Alignment = alignment;
    }

    public ImageSource Logo { get; private set; }
    public string Header { get; private set; }
    public string Title { get; private set; }
    public string Label { get; private set; }
    public string BelowScreenLabel { get; private set; }
    public TextAlignment Alignment { get; private set; }
  }

  public class WelcomeScreenVM
  {
    public WelcomeScreenVM(Lifetime lifetime, IHistoryManager history, IWelcomeScreenActionsExecutor executor, IList<ProfileGroup> groups,
      WelcomeData data, ProfileMode[] modes, int maxConfigurations, int maxSnapshots)
    {
      History = history;
      Executor = executor;
      Groups = groups ?? new ProfileGroup[] {null};
      Data = data;
      MaxConfigurations = maxConfigurations;
      MaxSnapshots = maxSnapshots;
    }

    public IHistoryManager History { get; private set; }
    public IWelcomeScreenActionsExecutor Executor { get; private set; }
    public IList<ProfileGroup> Groups { get; private set; }
    public WelcomeData Data { get; private set; }
    public int MaxConfigurations { get; private set; }
    public int MaxSnapshots { get; private set; }
    public Brush EmptyScreenBackground { get; set; }
  }
}

namespace JetBrains.Profiler.HistoryUI
{
  public class WelcomeScreenControl : UserControl
  {
    public WelcomeScreenControl()
    {
      DataContextChanged += (sender, args) => Build((WelcomeScreenVM) args.NewValue);
    }

    private void Build(WelcomeScreenVM vm)
    {
      var data = vm.Data;
      var executor = vm.Executor;
      var panel = new StackPanel {Margin = new Thickness(24)};
      if (data.Logo != null)
        panel.Children.Add(new Image {Source = data.Logo, Height = 64});
      panel.Children.Add(new TextBlock {Text = data.Header, FontSize = 24, TextAlignment = data.Alignment});
      panel.Children.Add(new TextBlock {Text = data.Title, TextAlignment = data.Alignment, Margin = new Thickness(0, 8, 0, 16)});
      foreach (var group in vm.Groups)
        panel.Children.Add(Button(group == null ? data.Label : data.Label + " " + group.Name, () => executor.LaunchNewProfile(group)));
      panel.Children.Add(Button("Open Snapshot...", () => executor.Open(null, null)));
      panel.Children.Add(new TextBlock {Text = data.BelowScreenLabel, TextAlignment = data.Alignment, Margin = new Thickness(0, 16, 0, 8)});
      foreach (var entry in vm.History.Configurations.Take(vm.MaxConfigurations))
      {
        var configuration = entry.Configuration;
        var row = new StackPanel {Orientation = Orientation.Horizontal};
        row.Children.Add(new TextBlock {Text = string.Format("{0} ({1} runs)", configuration.Argument, entry.Runs), Width = 400});
        row.Children.Add(Button("Run", () => executor.Profile(configuration)));
        row.Children.Add(Button("Edit and Run", () => executor.EditAndLaunchProfile(configuration)));
        panel.Children.Add(row);
      }
      foreach (var snapshot in vm.History.Snapshots.Take(vm.MaxSnapshots))
        panel.Children.Add(Button(snapshot.FullPath, () => executor.Open(snapshot, null)));
      Background = vm.EmptyScreenBackground;
      Content = new ScrollViewer {Content = panel};
    }

    private static Button Button(string text, System.Action action)
    {
      var button = new Button {Content = text, Margin = new Thickness(2), HorizontalAlignment = HorizontalAlignment.Left};
      button.Click += (sender, args) => action();
      return button;
    }
  }
}

namespace JetBrains.dotCover.Presentation.SnapshotCore.Actions.Interface
{
  /// <summary>
  /// An opened snapshot goes into the history. Coverage analysis is not part of this build, so
  /// its coverage is not shown.
  /// </summary>
  [ShellComponent]
  public class OpenSnapshotRoutine : IOpenSnapshotRoutine
  {
    private readonly IOpenedSnapshotsHistory myHistory;

    public OpenSnapshotRoutine(IOpenedSnapshotsHistory history)
    {
      myHistory = history;
    }

    public void OpenSnapshot()
    {
      var dialog = new Microsoft.Win32.OpenFileDialog {Filter = "Coverage snapshots (*.dcvr)|*.dcvr|All files (*.*)|*.*"};
      if (dialog.ShowDialog() == true)
        OpenSnapshot(dialog.FileName, SnapshotPersistenceState.UnsavedDocument, null);
    }

    public void OpenSnapshot(string snapshot, SnapshotPersistenceState state, ICoverageConfiguration configuration)
    {
      if (!File.Exists(snapshot))
      {
        Logger.Root.Error("There is no snapshot at " + snapshot);
        return;
      }
      if (configuration == null)
        myHistory.HandleSnapshotOpened(snapshot);
      else
        myHistory.HandleConfigurationSnapshotOpened(configuration, snapshot);
      Logger.Root.LogMessage(LoggingLevel.WARN, "Coverage analysis is not part of this build; the snapshot's coverage is not shown");
    }
  }
}
