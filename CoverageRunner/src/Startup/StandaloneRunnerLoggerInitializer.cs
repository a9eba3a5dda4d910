/*
 * Enables file logging only when the command line defines a LogFile key. It passes the startup
 * directory and the LogFile and LogLevel values to the shared logger initializer.
 */
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.dotCover.Resources;

namespace JetBrains.dotCover.StandaloneRunner.Startup
{
  internal static class StandaloneRunnerLoggerInitializer
  {
    public static void Initialize([NotNull] IHostCommandLine commandLine)
    {
      if (!commandLine.IsKeyDefined("LogFile"))
        return;

      DotCoverLoggerInitializer.Initialize("dotCover Standalone Runner", commandLine.StartupDirectory,
        commandLine.TryGetKeyValue("LogFile"),
        commandLine.TryGetKeyValue("LogLevel"));
    }
  }
}
