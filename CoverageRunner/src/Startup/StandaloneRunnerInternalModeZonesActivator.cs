/*
 * Enables the internal-toolkit zone exactly when the internal-mode product zone activator is
 * enabled. It keeps that activator and returns its answer unchanged, adding no condition of its
 * own, so this zone always follows internal mode.
 */
using JetBrains.Annotations;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.Environment;
using JetBrains.Application.Environment.Components;
using JetBrains.Application.Parts;
using JetBrains.dotCover.Zones;

namespace JetBrains.dotCover.StandaloneRunner.Startup
{
  [PublicAPI, ZoneActivator]
  internal class StandaloneRunnerInternalModeZonesActivator :
    IActivate<IInternalToolkitZone>
  {
    [NotNull] private readonly InternalModeProductZoneActivator myInternalModeProductZoneActivator;

    /// <summary>
    /// Initializes a new instance of the <see cref="StandaloneRunnerInternalModeZonesActivator"/> class.
    /// </summary>
    /// <param name="internalModeProductZoneActivator">The internal mode product zone activator.</param>
    public StandaloneRunnerInternalModeZonesActivator(
      [NotNull] InternalModeProductZoneActivator internalModeProductZoneActivator)
    {
      myInternalModeProductZoneActivator = internalModeProductZoneActivator;
    }

    /// <summary>
    /// The call is passed on each time rather than cached, so the result reflects the injected
    /// activator's state at the moment of the call.
    /// </summary>
    public bool ActivatorEnabled()
    {
      return myInternalModeProductZoneActivator.ActivatorEnabled();
    }
  }
}
