/*
 * Stand-in for the product zones that the coverage runner's zone markers require and its zone
 * activators switch on, and for the platform's internal-mode activator. Zones are plain markers
 * here: the shell host composes every component without filtering by zone.
 */
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.dotCover.Zones;

namespace JetBrains.dotCover.Zones
{
  [ZoneMarker]
  public interface IDotCoverProductZone : IZone
  {
  }

  [ZoneMarker]
  public interface IDotCoverWorkspaceZone : IZone
  {
  }

  [ZoneMarker]
  public interface IDotCoverCoreZone : IZone
  {
  }

  [ZoneMarker]
  public interface IDotCoverPresentationZone : IZone
  {
  }

  [ZoneMarker]
  public interface IStandaloneUIZone : IZone
  {
  }

  [ZoneMarker]
  public interface ISatelliteWorkspaceZone : IZone
  {
  }
}

namespace JetBrains.dotCover.Core
{
  public class DotCoverCoreZoneMarkerBase : IRequire<IDotCoverCoreZone>
  {
  }
}

namespace JetBrains.Common.ActivityTracking
{
  [ZoneMarker]
  public interface IDotCommonActivityTrackingZone : IZone
  {
  }
}

namespace JetBrains.Common.Util.Shell
{
  [ZoneMarker]
  public interface IDotCommonSharedZone : IZone
  {
  }
}

namespace JetBrains.Profiler
{
  [ZoneMarker]
  public interface IWpfUIProfilerZone : IZone
  {
  }
}

namespace JetBrains.Profiler.Windows
{
  [ZoneMarker]
  public interface ICoverageWindowsProfilerZone : IZone
  {
  }
}

namespace JetBrains.Profiler.InternalLauncher
{
  [ZoneMarker]
  public interface IInternalLauncherZone : IZone
  {
  }
}

namespace JetBrains.Profiler.Configurator
{
  [ZoneMarker]
  public interface IConfiguratorProfilerZone : IZone
  {
  }
}

namespace JetBrains.Profiler.History
{
  [ZoneMarker]
  public interface IHistoryProfilerZone : IZone
  {
  }
}

namespace JetBrains.Application.Parts
{
  [ZoneMarker]
  public interface IInternalToolkitZone : IZone
  {
  }
}

namespace JetBrains.Application.Environment.Components
{
  /// <summary>
  /// Internal mode is off in this build.
  /// </summary>
  public class InternalModeProductZoneActivator
  {
    public bool ActivatorEnabled()
    {
      return false;
    }
  }
}
