/*
 * Stand-in for the parts of the desktop shell that the coverage runner's start-up and components
 * use: the pre-release time bomb, the host mixins, the shutdown requests, the application trait,
 * the shell locks with their reentrancy guard, the settings store and the colour theme that the
 * theme fillers fill.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using JetBrains.Application;
using JetBrains.Application.Environment.HostParameters;
using JetBrains.DataFlow;
using JetBrains.UI.Components.Theming;
using JetBrains.Util.Threading.Tasks;

namespace JetBrains.Common.Util
{
  public static class HardcodedTimeBomb
  {
    /// <summary>
    /// No expiry date is known for this build, so the check refuses: the expiry check stays in
    /// force.
    /// </summary>
    public static bool ProductIsAllowedToRun()
    {
      return false;
    }
  }
}

namespace JetBrains.Application.Environment.HostParameters
{
  public interface IJetHostMixin
  {
  }
}

namespace JetBrains.UI.Application.Env
{
  public class InitStdWindowsAppFxHostMixin : IJetHostMixin
  {
  }

  public class NativeComponentManagerProxyHostMixin : IJetHostMixin
  {
  }

  public class ActiproControlsHostMixin : IJetHostMixin
  {
  }
}

namespace JetBrains.Application.Environment
{
  /// <summary>
  /// Where shutdown is asked for; the shell host ends its message loop on the first request.
  /// </summary>
  [ShellComponent]
  public class ApplicationShutdownRequests
  {
    public enum ShutdownErrorStatus
    {
      NoError,
      Error
    }

    public ApplicationShutdownRequests()
    {
      ShutdownRequests = new Signal<ShutdownErrorStatus>();
    }

    public ISignal<ShutdownErrorStatus> ShutdownRequests { get; private set; }

    public void ShutdownRequested(ShutdownErrorStatus status)
    {
      ShutdownRequests.Fire(status);
    }
  }
}

namespace JetBrains.Application
{
  public interface IProductCommandLine : ICommandLine
  {
  }

  public class ApplyCommandLineKeysToLogger
  {
    public ApplyCommandLineKeysToLogger(IProductCommandLine commandLine)
    {
    }
  }

  public interface IStandaloneApplicationTrait
  {
    UI.RichText.RichText CommandLineHelpText { get; }
    bool IsSingleInstanceStandaloneProduct { get; }
    string MainMenuActionID { get; }
    string MainToolbarActionID { get; }
  }

  public interface IShellLocks
  {
    ReentrancyGuard ReentrancyGuard { get; }
  }

  [ShellComponent]
  public class ShellLocks : IShellLocks
  {
    public ShellLocks()
    {
      ReentrancyGuard = new ReentrancyGuard();
    }

    public ReentrancyGuard ReentrancyGuard { get; private set; }
  }
}

namespace JetBrains.Util.Threading.Tasks
{
  /// <summary>
  /// Runs an action at once, unless another one is running under the guard: then it is queued and
  /// runs when that one is done.
  /// </summary>
  public class ReentrancyGuard
  {
    private readonly Queue<Action> myQueue = new Queue<Action>();
    private bool myExecuting;

    public void ExecuteOrQueue(string name, Action action)
    {
      myQueue.Enqueue(action);
      if (myExecuting)
        return;
      myExecuting = true;
      try
      {
        while (myQueue.Count > 0)
          myQueue.Dequeue()();
      }
      finally
      {
        myExecuting = false;
      }
    }
  }
}

namespace JetBrains.UI.Application
{
  public interface IUIApplication
  {
    IShellLocks ShellLocks { get; }
  }

  [ShellComponent]
  public class UIApplication : IUIApplication
  {
    public UIApplication(IShellLocks shellLocks)
    {
      ShellLocks = shellLocks;
    }

    public IShellLocks ShellLocks { get; private set; }
  }
}

namespace JetBrains.UI.RichText
{
  public class RichText
  {
  }
}

namespace JetBrains.Application.Settings
{
  public interface ISettingsStore
  {
  }

  [ShellComponent]
  public class SettingsStore : ISettingsStore
  {
  }
}

namespace JetBrains.UI.Components.Theming
{
  public enum ThemeColor
  {
    ActiProDockSiteBackground,
    StatusBarBackground,
    StatusBarForeground
  }

  public class ColorTheme
  {
    private readonly Dictionary<ThemeColor, Color> myColors = new Dictionary<ThemeColor, Color>();

    public void SetGDIColor(ThemeColor key, Color color)
    {
      myColors[key] = color;
    }
  }
}

namespace JetBrains.Standalone.Shell.Components.Theming
{
  public abstract class StandaloneThemeColorFiller
  {
    public abstract void FillColorTheme(ColorTheme theme);
  }

  /// <summary>
  /// The shell's colour theme, filled at start by every filler component.
  /// </summary>
  [ShellComponent]
  public class StandaloneColorTheme : ColorTheme
  {
    public StandaloneColorTheme(IEnumerable<StandaloneThemeColorFiller> fillers)
    {
      foreach (var filler in fillers)
        filler.FillColorTheme(this);
    }
  }
}
