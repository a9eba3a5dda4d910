/*
 * Requires the entry-point zone that the program's host is created with.
 */
using JetBrains.Annotations;
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.dotCover.StandaloneRunner
{
  [PublicAPI, ZoneMarker]
  public class ZoneMarker : IRequire<IStandaloneRunnerEntryPointZone>
  {
  }
}
