/*
 * Chooses what the standalone runner shows at startup. If the first positional command-line
 * argument parses as a path to an existing file, it schedules opening that file as a snapshot,
 * gated by a licence check. Otherwise it schedules the welcome screen. Both jobs are queued with a
 * 0.3 second delay and bound to the shell lifetime.
 */
using System;
using JetBrains.Annotations;
using JetBrains.DataFlow;
using JetBrains.Application;
using JetBrains.dotCover.Core.Infrastructure.Model.Interface;
using JetBrains.dotCover.Presentation.SnapshotCore.Actions.Interface;
using JetBrains.dotCover.Workspace.SnapshotCore.Model.Interface;
using JetBrains.Threading;
using JetBrains.Util;

namespace JetBrains.dotCover.StandaloneRunner.Components
{
  [ShellComponent]
  class StandaloneRunnerInitializer
  {
    public StandaloneRunnerInitializer(
      [NotNull] Lifetime lifetime,
      [NotNull] IHostCommandLine commandLine,
      [NotNull] IOpenSnapshotRoutine openSnapshotRoutine,
      [NotNull] WelcomeScreenManager welcomeScreenManager,
      [NotNull] IThreading threading,
      [NotNull] ILicenseCheckerFacade licenseCheckerFacade)
    {
      if (lifetime == null) throw new ArgumentNullException("lifetime");
      if (commandLine == null) throw new ArgumentNullException("commandLine");
      if (openSnapshotRoutine == null) throw new ArgumentNullException("openSnapshotRoutine");
      if (welcomeScreenManager == null) throw new ArgumentNullException("welcomeScreenManager");
      if (threading == null) throw new ArgumentNullException("threading");
      if (licenseCheckerFacade == null) throw new ArgumentNullException("licenseCheckerFacade");

      FileSystemPath fileToOpen = null;
      // Only the first non-keyed parameter counts. TryParse can return null for a string that is
      // not a path, and the null check below covers that case.
      if (commandLine.NonKeyedParameters.Count > 0)
      {
        fileToOpen = FileSystemPath.TryParse(commandLine.NonKeyedParameters[0]);
      }

      // A missing file or a directory fails ExistsFile and falls back to the welcome screen. For
      // example, passing a folder path shows the welcome screen rather than an error.
      if (fileToOpen != null && fileToOpen.ExistsFile)
      {
        threading.QueueAt(lifetime, "OpenSnapshot", TimeSpan.FromSeconds(0.3), () =>
          {
            // The licence is checked when the queued job runs, not at construction. If the licence
            // is invalid, neither the snapshot nor the welcome screen is shown.
            if (licenseCheckerFacade.CheckLicenseIsValid())
            {
              // Opened as an unsaved document. The closure captures fileToOpen, so the path used
              // is the one parsed at startup.
              openSnapshotRoutine.OpenSnapshot(
                fileToOpen.FullPath, SnapshotPersistenceState.UnsavedDocument, null);
            }
          });
      }
      else
      {
        threading.QueueAt(lifetime, "ShowWelcomeScreen", 
          TimeSpan.FromSeconds(0.3), welcomeScreenManager.ShowWelcomeScreen);
      }
    }
  }
}
