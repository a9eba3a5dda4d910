/*
 * Shows the splash image without auto-close and schedules its closing through the current
 * dispatcher. The image disappears once the message loop handles Loaded-priority work.
 */
using System;
using System.Windows;
using JetBrains.Util.Logging;

namespace JetBrains.dotCover.StandaloneRunner.Startup
{
  internal class StandaloneRunnerSplashScreen : System.Windows.SplashScreen
  {
    private StandaloneRunnerSplashScreen() : base(@"Resources\SplashScreenImage.png")
    {
    }

    public static void Show()
    {
      var splashScreen = new StandaloneRunnerSplashScreen();
      splashScreen.Show(false);
      System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
        System.Windows.Threading.DispatcherPriority.Loaded, 
        new Action<System.Windows.SplashScreen>(CloseSplashScreen), splashScreen);
    }

    private static void CloseSplashScreen(System.Windows.SplashScreen splash)
    {
      try
      {
        // Fades out over 0.3 seconds. If that throws, a zero-duration close is tried, and any
        // further failure is swallowed by the logger's silent catch.
        splash.Close(TimeSpan.FromSeconds(0.3));
      }
      catch
      {
        Logger.CatchSilent(() => splash.Close(TimeSpan.Zero));
      }
    }
  }
}
