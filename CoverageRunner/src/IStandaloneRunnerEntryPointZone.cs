/*
 * The coverage runner's entry-point zone: the zone its shell host is created with, and the one the
 * root zone marker requires.
 */
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.dotCover.StandaloneRunner
{
  [ZoneMarker]
  public interface IStandaloneRunnerEntryPointZone : IZone
  {
  }
}
