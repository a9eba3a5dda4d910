/*
 * Switches on, unconditionally, the full set of zones the standalone runner needs. These are the
 * product, workspace, core and presentation zones; the shared and activity-tracking zones; the
 * coverage, WPF UI, internal launcher, configurator and history profiler zones; and the satellite
 * workspace zone. ActivatorEnabled always returns true, so none of these zones depends on any
 * setting.
 */
using JetBrains.Annotations;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.Environment;
using JetBrains.Application.Parts;
using JetBrains.Common.ActivityTracking;
using JetBrains.Common.Util.Shell;
using JetBrains.dotCover.Resources;
using JetBrains.dotCover.Zones;
using JetBrains.Profiler;
using JetBrains.Profiler.Configurator;
using JetBrains.Profiler.History;
using JetBrains.Profiler.InternalLauncher;
using JetBrains.Profiler.Windows;

namespace JetBrains.dotCover.StandaloneRunner.Startup
{
  [PublicAPI, ZoneActivator]
  internal class StandaloneRunnerZonesActivator : 
    IActivate<IDotCoverProductZone>, IActivate<IDotCoverWorkspaceZone>, IActivate<IDotCoverCoreZone>, IActivate<IDotCoverPresentationZone>,
    IActivate<IDotCommonSharedZone>, IActivate<IDotCommonActivityTrackingZone>,
    IActivate<ICoverageWindowsProfilerZone>, IActivate<IWpfUIProfilerZone>, IActivate<IInternalLauncherZone>, IActivate<IConfiguratorProfilerZone>, IActivate<IHistoryProfilerZone>,
    IActivate<ISatelliteWorkspaceZone>
  {
    public bool ActivatorEnabled()
    {
      return true;
    }
  }
}
