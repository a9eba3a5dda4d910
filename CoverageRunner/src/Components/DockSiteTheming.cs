/*
 * Restyles every Actipro dock site that the docking manager exposes during the shell lifetime. For
 * each non-null dock site it sets the background directly. It then adds brushes, thicknesses and a
 * corner radius under Actipro theme resource keys for the tabbed MDI container, covering active,
 * selected, normal and hover tabs. The three brushes are fields created once per component and
 * shared across all keys and dock sites.
 */
using System;
using System.Windows;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Docking;
using ActiproSoftware.Windows.Themes;
using JetBrains.Annotations;
using JetBrains.DataFlow;
using JetBrains.Application;
using JetBrains.Standalone.TabWell.StdApplicationUI.Docking;
using JetBrains.Util;

namespace JetBrains.dotCover.StandaloneRunner.Components
{
  [ShellComponent]
  class DockSiteTheming
  {
    /// <summary>
    /// Used for the dock site background and for the background and border of normal, unselected
    /// tabs.
    /// </summary>
    readonly SolidColorBrush myBackgroundBrush = new SolidColorBrush(Color.FromRgb(199, 206, 218));
    /// <summary>
    /// Used for the active, focused and selected tab backgrounds and borders, so the active tab
    /// strip shows one colour. Selected text and glyphs on it are white.
    /// </summary>
    readonly SolidColorBrush myActiveTabItemBrush = new SolidColorBrush(Color.FromRgb(67, 148, 230));
    /// <summary>
    /// Used for the background and border of a hovered tab. Hover text and glyphs are black.
    /// </summary>
    readonly SolidColorBrush myTabItemHoverBrush = new SolidColorBrush(Color.FromRgb(248, 248, 248));

    public DockSiteTheming(
      [NotNull] Lifetime lifetime, 
      [NotNull] IActiProDockingManager actiProDockingManager)
    {
      if (lifetime == null) throw new ArgumentNullException("lifetime");
      if (actiProDockingManager == null) throw new ArgumentNullException("actiProDockingManager");
      
      // The callback runs for each non-null dock site value while lifetime is alive, and it
      // receives the dock site itself to style.
      actiProDockingManager.DockSite.ForEachValue_NotNull(lifetime, (dockSiteLifetime, dockSite) =>
        {
          // Background is set on the control itself. The remaining values go into its Resources
          // dictionary under the theme's keys.
          dockSite.Background = myBackgroundBrush;
          dockSite.Resources.Add(AssetResourceKeys.TabbedMdiContainerTabControlBackgroundActiveFocusedBrushKey, myActiveTabItemBrush);
          dockSite.Resources.Add(AssetResourceKeys.TabbedMdiContainerTabControlBackgroundActiveNormalBrushKey, myActiveTabItemBrush);
          // Tab control padding of 4 at the top and 0 on the left, right and bottom.
          dockSite.Resources.Add(AssetResourceKeys.TabbedMdiContainerTabControlPaddingNormalThicknessKey, new Thickness(0.0, 4.0, 0.0, 0.0));
          dockSite.Resources.Add(AssetResourceKeys.TabbedMdiContainerTabItemBackgroundActiveFocusedBrushKey, myActiveTabItemBrush);
          dockSite.Resources.Add(AssetResourceKeys.TabbedMdiContainerTabItemBackgroundActiveSelectedBrushKey, myActiveTabItemBrush);
          dockSite.Resources.Add(AssetResourceKeys.TabbedMdiContainerTabItemBorderActiveFocusedBrushKey, myActiveTabItemBrush);
          dockSite.Resources.Add(AssetResourceKeys.TabbedMdiContainerTabItemBorderActiveSelectedBrushKey, myActiveTabItemBrush);
          dockSite.Resources.Add(AssetResourceKeys.TabbedMdiContainerTabItemForegroundActiveSelectedBrushKey, Brushes.White);
          dockSite.Resources.Add(AssetResourceKeys.TabbedMdiContainerTabItemGlyphBackgroundActiveSelectedBrushKey,Brushes.White);
          dockSite.Resources.Add(AssetResourceKeys.TabbedMdiContainerTabItemGlyphBackgroundInactiveSelectedBrushKey, Brushes.White);
          dockSite.Resources.Add(AssetResourceKeys.TabbedMdiContainerTabItemBackgroundNormalBrushKey, myBackgroundBrush);
          dockSite.Resources.Add(AssetResourceKeys.TabbedMdiContainerTabItemBorderNormalBrushKey, myBackgroundBrush);
          dockSite.Resources.Add(AssetResourceKeys.TabbedMdiContainerTabItemForegroundNormalBrushKey, Brushes.Black);
          dockSite.Resources.Add(AssetResourceKeys.TabbedMdiContainerTabItemBackgroundHoverBrushKey, myTabItemHoverBrush);
          dockSite.Resources.Add(AssetResourceKeys.TabbedMdiContainerTabItemBorderHoverBrushKey, myTabItemHoverBrush);
          dockSite.Resources.Add(AssetResourceKeys.TabbedMdiContainerTabItemForegroundHoverBrushKey, Brushes.Black);
          dockSite.Resources.Add(AssetResourceKeys.TabbedMdiContainerTabItemGlyphBackgroundHoverBrushKey, Brushes.Black);
          // Header top margin is zero on three sides, with a bottom value of -0.01.
          dockSite.Resources.Add(AssetResourceKeys.TabbedMdiContainerTabControlHeaderTopMarginNormalThicknessKey, new Thickness(0.0, 0.0, 0.0, -0.01));
          dockSite.Resources.Add(AssetResourceKeys.TabbedMdiContainerTabItemBorderNormalCornerRadiusKey, new CornerRadius(0));
        });
    }
  }
}
