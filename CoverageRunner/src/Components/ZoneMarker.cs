/*
 * Places this namespace's components in the core zone and makes them available only when the
 * presentation and standalone UI zones are active too.
 */
using JetBrains.Annotations;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.dotCover.Core;
using JetBrains.dotCover.Presentation.SnapshotCore;
using JetBrains.dotCover.Zones;

namespace JetBrains.dotCover.StandaloneRunner.Components
{
  [PublicAPI, ZoneMarker]
  public class ZoneMarker : DotCoverCoreZoneMarkerBase, IRequire<IDotCoverPresentationZone>,
                            IRequire<IStandaloneUIZone>
  {
  }
}
