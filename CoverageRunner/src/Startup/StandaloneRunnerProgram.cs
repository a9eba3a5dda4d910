/*
 * Entry point of the desktop runner. It checks the pre-release expiry, builds the command line and
 * sets up logging. It then creates the shell host for the entry-point zone with three host mixins,
 * shows the splash screen, builds the component container and runs the message loop. Any startup
 * exception is logged and shown in a message box instead of escaping Main.
 */
using System;
using System.Windows;
using JetBrains.Application;
using JetBrains.Application.Environment.HostParameters;
using JetBrains.Common.Util;
using JetBrains.dotCover.Resources;
using JetBrains.Standalone.TabWell.Shell.Host;
using JetBrains.UI.Application.Env;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.dotCover.StandaloneRunner.Startup
{
  internal static class StandaloneRunnerProgram
  {
    #region Implementation

    private static readonly IJetHostMixin[] StandaloneMixins =
    {
      new InitStdWindowsAppFxHostMixin(),
      new NativeComponentManagerProxyHostMixin(),
      new ActiproControlsHostMixin()
    };

    #endregion


    [STAThread]
    public static void Main(string[] args)
    {
      // An expired build stops here, before any lifetime, logging or host is created.
      if (!HardcodedTimeBomb.ProductIsAllowedToRun())
      {
        ShowMessage("This pre-release product version has expired. " +
        "Please install a more recent pre-release version, or a release version of the product.");
        return;
      }

      // Disposing this definition when Main exits ends the lifetime that the host and its
      // components are bound to.
      using (var definition = new TransientLifetime(null))
      {
        var commandLine = new HostCommandLine(FileSystemUtil.GetCurrentDirectory(), args);

        StandaloneRunnerLoggerInitializer.Initialize(commandLine);

        try
        {
          var shellBasedHost = new ShellBasedHost(definition.Lifetime, typeof(IStandaloneRunnerEntryPointZone), commandLine, StandaloneMixins);
          // The splash screen is shown before the container is built. It closes itself once the
          // message loop processes Loaded-priority work.
          StandaloneRunnerSplashScreen.Show();
          shellBasedHost.GetContainer();
          shellBasedHost.RunMessageLoop();
        }
        catch (Exception exception)
        {
          Logger.LogExceptionSilently(exception);
          ShowMessage("Failed to start product. " + exception.Message);
        }
      }
    }

    private static void ShowMessage(string text)
    {
      MessageBox.Show(text, "JetBrains dotCover", MessageBoxButton.OK, MessageBoxImage.Asterisk);
    }
  }
}
