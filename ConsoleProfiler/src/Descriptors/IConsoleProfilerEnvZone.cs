/*
 * The environment zone the console profiler runs in: the host is started in it, and the
 * assembly's zone marker requires it.
 */
using JetBrains.Application.BuildScript.Application.Zones;

namespace JetBrains.dotTrace.ConsoleProfiler.Descriptors
{
  [ZoneMarker]
  public interface IConsoleProfilerEnvZone : IZone
  {
  }
}
