/*
 * Acts as the welcome screen's action handler and also builds the screen. ShowWelcomeScreen
 * creates the view model with this object as its executor and places the control in a document
 * window; the view model then calls back into the launch, edit, profile and open methods. Each
 * callback first asks the license checker and silently does nothing when the license is invalid.
 * Otherwise it wraps the given profile configuration in a coverage configuration for the
 * application-launcher context and hands it to the matching routine.
 */
using System;
using System.Windows;
using System.Windows.Media;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.DataFlow;
using JetBrains.dotCover.Core.Infrastructure.Model.Interface;
using JetBrains.dotCover.Core.ProfilerLauncher.Model;
using JetBrains.dotCover.Core.ProfilerLauncher.Model.Interface;
using JetBrains.dotCover.Presentation.ProfilerLauncher.Actions;
using JetBrains.dotCover.Presentation.SnapshotCore.Actions.Interface;
using JetBrains.dotCover.Workspace.SnapshotCore.Model.Interface;
using JetBrains.Profiler;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Factories;
using JetBrains.Profiler.History;
using JetBrains.Profiler.HistoryUI;
using JetBrains.Profiler.HistoryUI.ViewModel;
using JetBrains.Standalone.TabWell.StdApplicationUI.Docking;
using JetBrains.UI.CrossFramework;
using JetBrains.Util;

namespace JetBrains.dotCover.StandaloneRunner.Components
{
  [PublicAPI, ShellComponent]
  internal class WelcomeScreenManager : IWelcomeScreenActionsExecutor
  {
    /// <summary>
    /// The parent lifetime for each welcome window's child lifetime, which also holds its view model.
    /// </summary>
    [NotNull] private readonly Lifetime myLifetime;
    [NotNull] private readonly IHistoryManager myHistoryManager;
    [NotNull] private readonly IOpenSnapshotRoutine myOpenSnapshotRoutine;
    [NotNull] private readonly ICoverApplicationRoutine myCoverApplicationRoutine;
    [NotNull] private readonly ICoverRoutine myCoverRoutine;
    [NotNull] private readonly IConfiguratorFacade myConfiguratorFacade;
    [NotNull] private readonly ICoverageConfigurationsHistory myCoverageConfigurationsHistory;
    /// <summary>
    /// The docking manager that hosts each welcome window as a document.
    /// </summary>
    [NotNull] private readonly ITabWellDockingManager myDockingManager;
    [NotNull] private readonly ILicenseCheckerFacade myLicenseCheckerFacade;

    public WelcomeScreenManager(
      [NotNull] Lifetime lifetime, 
      [NotNull] IHistoryManager historyManager, 
      [NotNull] IOpenSnapshotRoutine openSnapshotRoutine, 
      [NotNull] ICoverApplicationRoutine coverApplicationRoutine, 
      [NotNull] ICoverRoutine coverRoutine, 
      [NotNull] IConfiguratorFacade configuratorFacade, 
      [NotNull] ICoverageConfigurationsHistory coverageConfigurationsHistory,
      [NotNull] ITabWellDockingManager dockingManager, 
      [NotNull] ILicenseCheckerFacade licenseCheckerFacade)
    {
      if (lifetime == null) throw new ArgumentNullException("lifetime");
      if (historyManager == null) throw new ArgumentNullException("historyManager");
      if (openSnapshotRoutine == null) throw new ArgumentNullException("openSnapshotRoutine");
      if (coverApplicationRoutine == null) throw new ArgumentNullException("coverApplicationRoutine");
      if (coverRoutine == null) throw new ArgumentNullException("coverRoutine");
      if (configuratorFacade == null) throw new ArgumentNullException("configuratorFacade");
      if (coverageConfigurationsHistory == null) throw new ArgumentNullException("coverageConfigurationsHistory");
      if (dockingManager == null) throw new ArgumentNullException("dockingManager");
      myLifetime = lifetime;
      myHistoryManager = historyManager;
      myOpenSnapshotRoutine = openSnapshotRoutine;
      myCoverApplicationRoutine = coverApplicationRoutine;
      myCoverRoutine = coverRoutine;
      myConfiguratorFacade = configuratorFacade;
      myCoverageConfigurationsHistory = coverageConfigurationsHistory;
      myDockingManager = dockingManager;
      myLicenseCheckerFacade = licenseCheckerFacade;
    }

    public void ShowWelcomeScreen()
    {
      const string header = "Welcome to dotCover";
      const string title = "Perform coverage analysis, explore snapshots,\nfind new opportunities to improve your application";
      const string label = "Analyze";
      const string belowScreenLabel = "Recently Analyzed Configurations";
      // The header, title, label and below-screen label are fixed text, shown centered.
      var welcomeData = new WelcomeData(null, header, title, label, belowScreenLabel, TextAlignment.Center);

      // Each call creates a separate document window on its own child lifetime of the component
      // lifetime.
      var lifetimeDefinition = Lifetimes.Define(myLifetime);
      // The view model gets this object as its actions executor, which is how the screen's buttons
      // reach the methods below. It is offered only the Profile mode.
      var welcomeScreenVM = 
        new WelcomeScreenVM(lifetimeDefinition.Lifetime, myHistoryManager, this, null, welcomeData, new ProfileMode[]{ ProfileMode.Profile }, 8*4, 16)
      {
        EmptyScreenBackground = new SolidColorBrush(Colors.White)
      };
      var welcomeScreenControl = new WelcomeScreenControl { DataContext = welcomeScreenVM };

      var documentWindow = myDockingManager.CreateDocumentWindow(lifetimeDefinition.Lifetime, "Welcome");
      documentWindow.Content = new EitherControl(welcomeScreenControl);
      documentWindow.Activate(true);
      // Closing the frame ends the window's child lifetime, which releases the view model too.
      documentWindow.Frame.Closed.Advise(lifetimeDefinition.Lifetime, lifetimeDefinition.Terminate);
    }

    public void LaunchNewProfile(ProfileGroup group)
    {
      // Returns without any feedback here when the license check fails; the same check guards
      // every action method below.
      if (!myLicenseCheckerFacade.CheckLicenseIsValid())
        return;

      // A null group starts the cover-application routine with no configuration. Otherwise an
      // empty argument from the group's factory seeds a new profile configuration, which is
      // wrapped for the application-launcher context.
      if (group == null)
      {
        myCoverApplicationRoutine.CoverApplication(null);
      }
      else
      {
        var argument = group.ArgumentFactory.CreateEmpty();
        var configuration = new ProfileConfiguration { Argument = argument };
        myCoverApplicationRoutine.CoverApplication(new CoverageConfiguration(configuration, ConfigurationContext.ApplicationLauncher));
      }
    }

    public void EditAndLaunchProfile(ProfileConfiguration configuration)
    {
      if (!myLicenseCheckerFacade.CheckLicenseIsValid())
        return;

      var initialConfiguration = new CoverageConfiguration(configuration, ConfigurationContext.ApplicationLauncher);
      // The configurator edits the wrapped configuration. A null result stops here, so nothing is
      // recorded in the history and nothing runs.
      var newConfiguration = myConfiguratorFacade.EditConfiguration(initialConfiguration, ConfigurationContext.ApplicationLauncher);
      if (newConfiguration == null)
        return;

      // The history learns that the initial configuration was replaced before the new
      // configuration is run.
      if (myCoverageConfigurationsHistory != null)
        myCoverageConfigurationsHistory.HandleConfigurationChanged(initialConfiguration, newConfiguration);

      myCoverRoutine.RunConfiguration(newConfiguration);
    }

    /// <summary>
    /// Runs the given configuration directly, without the configurator or a history update.
    /// </summary>
    public void Profile(ProfileConfiguration configuration)
    {
      if (!myLicenseCheckerFacade.CheckLicenseIsValid())
        return;

      myCoverRoutine.RunConfiguration(new CoverageConfiguration(configuration, ConfigurationContext.ApplicationLauncher));
    }

    public void Open(FileSystemPath path, ProfileConfiguration configuration)
    {
      if (!myLicenseCheckerFacade.CheckLicenseIsValid())
        return;

      // With no path, the routine's no-argument overload is used. Otherwise the snapshot at that
      // path is opened as waiting for persistence, and the configuration is wrapped only when one
      // is given.
      if (path == null)
      {
        myOpenSnapshotRoutine.OpenSnapshot();
        return;
      }
      myOpenSnapshotRoutine.OpenSnapshot(path.FullPath, SnapshotPersistenceState.WaitingPersistence,
        configuration == null ? null : new CoverageConfiguration(configuration, ConfigurationContext.ApplicationLauncher));
    }
  }
}
