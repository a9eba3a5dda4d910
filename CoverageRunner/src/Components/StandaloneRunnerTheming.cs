/*
 * Fills the standalone colour theme so that the dock site background and the status bar use the
 * operating system's control colours instead of fixed values. DockSiteTheming separately sets a
 * fixed brush on the dock site's own Background property.
 */
using System.Drawing;
using JetBrains.Application;
using JetBrains.UI.Components.Theming;
using JetBrains.Standalone.Shell.Components.Theming;

namespace JetBrains.dotCover.StandaloneRunner.Components
{
  [ShellComponent]
  internal class StandaloneRunnerTheming : StandaloneThemeColorFiller
  {
    public override void FillColorTheme(ColorTheme theme)
    {
      theme.SetGDIColor(ThemeColor.ActiProDockSiteBackground, SystemColors.Control);
      theme.SetGDIColor(ThemeColor.StatusBarBackground, SystemColors.Control);
      theme.SetGDIColor(ThemeColor.StatusBarForeground, SystemColors.ControlText);
    }
  }
}
