/*
 * Connects update checking to the shared licence checker. Construction arguments go to
 * LicenseCheckerFacade, and the override sends update checks to the updates tracker in standalone
 * mode, together with the licence mode the base class reports.
 */
using JetBrains.Annotations;
using JetBrains.DataFlow;
using JetBrains.Application;
using JetBrains.Application.License2;
using JetBrains.Application.Settings;
using JetBrains.dotCover.Core.Infrastructure.Model;
using JetBrains.dotCover.Core.Infrastructure.Model.Interface;

namespace JetBrains.dotCover.StandaloneRunner.Components
{
  [ShellComponent]
  class StandaloneRunnerLicenseCheckerFacade : LicenseCheckerFacade
  {
    private readonly IDotCoverUpdatesTracker myUpdatesTracker;

    public StandaloneRunnerLicenseCheckerFacade([NotNull] Lifetime lifetime,
                                [NotNull] ILicense2CheckComponent licenseCheckComponent,
                                [NotNull] ISettingsStore settingsStore,
                                [NotNull] ICommandLine commandLine,
                                [NotNull] IDotCoverUpdatesTracker updatesTracker)
      : base(lifetime, licenseCheckComponent, settingsStore, commandLine)
    {
      // Only updatesTracker is checked here. The other arguments go to the base constructor
      // unchanged.
      if (updatesTracker == null) throw new System.ArgumentNullException("updatesTracker");
      myUpdatesTracker = updatesTracker;
    }

    protected override void CheckForUpdates()
    {
      // The application mode is fixed to Standalone. The licence mode is read from the base at
      // call time, and the third argument is always null.
      myUpdatesTracker.CheckForUpdates(DotCoverApplicationMode.Standalone, GetLicenseMode(), null);
    }
  }
}
