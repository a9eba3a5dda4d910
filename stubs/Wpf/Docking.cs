/*
 * Stand-in for the docking of the desktop shell and the third-party docking controls under it, as
 * the coverage runner uses them. Each document window is a top-level WPF window whose content sits
 * in a dock site of its own; the docking manager's current dock site is that of the newest window.
 * Also the wrapper that hands a WPF control to the shell, and the workspace presentation that a
 * snapshot's view is shown through.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Docking;
using JetBrains.Application;
using JetBrains.DataFlow;
using JetBrains.UI.CrossFramework;

namespace ActiproSoftware.Windows.Controls.Docking
{
  public class DockSite : ContentControl
  {
  }
}

namespace ActiproSoftware.Windows.Themes
{
  /// <summary>
  /// Theme resource keys: distinct objects.
  /// </summary>
  public static class AssetResourceKeys
  {
    public static readonly object TabbedMdiContainerTabControlBackgroundActiveFocusedBrushKey = new object();
    public static readonly object TabbedMdiContainerTabControlBackgroundActiveNormalBrushKey = new object();
    public static readonly object TabbedMdiContainerTabControlPaddingNormalThicknessKey = new object();
    public static readonly object TabbedMdiContainerTabItemBackgroundActiveFocusedBrushKey = new object();
    public static readonly object TabbedMdiContainerTabItemBackgroundActiveSelectedBrushKey = new object();
    public static readonly object TabbedMdiContainerTabItemBorderActiveFocusedBrushKey = new object();
    public static readonly object TabbedMdiContainerTabItemBorderActiveSelectedBrushKey = new object();
    public static readonly object TabbedMdiContainerTabItemForegroundActiveSelectedBrushKey = new object();
    public static readonly object TabbedMdiContainerTabItemGlyphBackgroundActiveSelectedBrushKey = new object();
    public static readonly object TabbedMdiContainerTabItemGlyphBackgroundInactiveSelectedBrushKey = new object();
    public static readonly object TabbedMdiContainerTabItemBackgroundNormalBrushKey = new object();
    public static readonly object TabbedMdiContainerTabItemBorderNormalBrushKey = new object();
    public static readonly object TabbedMdiContainerTabItemForegroundNormalBrushKey = new object();
    public static readonly object TabbedMdiContainerTabItemBackgroundHoverBrushKey = new object();
    public static readonly object TabbedMdiContainerTabItemBorderHoverBrushKey = new object();
    public static readonly object TabbedMdiContainerTabItemForegroundHoverBrushKey = new object();
    public static readonly object TabbedMdiContainerTabItemGlyphBackgroundHoverBrushKey = new object();
    public static readonly object TabbedMdiContainerTabControlHeaderTopMarginNormalThicknessKey = new object();
    public static readonly object TabbedMdiContainerTabItemBorderNormalCornerRadiusKey = new object();
  }
}

namespace JetBrains.UI.CrossFramework
{
  public class EitherControl
  {
    public EitherControl(FrameworkElement control)
    {
      Control = control;
    }

    public FrameworkElement Control { get; private set; }
  }
}

namespace JetBrains.dotCover.Presentation.SnapshotCore.Services.Interface
{
  public interface IWorkspaceToolWindowManager
  {
    void ShowWorkspaceToolWindow(Func<Lifetime, IWorkspacePresentation> createContent);
  }

  public interface IWorkspacePresentation
  {
    IWorkspacePresenter Presenter { get; }
    IWorkspaceView View { get; }
  }

  public interface IWorkspacePresenter
  {
    string PresentableName { get; }
    ISimpleSignal PresentableNameChanged { get; }
    void OnBeforeClosed();
  }

  public interface IWorkspaceView
  {
    FrameworkElement Control { get; }
  }
}

namespace JetBrains.Standalone.TabWell.StdApplicationUI.Docking
{
  public interface ITabWellDockingManager
  {
    FramedDocumentWindow CreateDocumentWindow(Lifetime lifetime, string title);
  }

  public interface IActiProDockingManager
  {
    IProperty<DockSite> DockSite { get; }
  }

  public class DocumentFrame
  {
    public DocumentFrame()
    {
      Closed = new SimpleSignal();
    }

    public ISimpleSignal Closed { get; private set; }
  }

  /// <summary>
  /// Closing the window fires the frame's Closed; the end of the lifetime closes the window.
  /// </summary>
  public class FramedDocumentWindow
  {
    private readonly Window myWindow;
    private readonly DockSite myDockSite;
    private EitherControl myContent;

    public FramedDocumentWindow(Lifetime lifetime, string title, DockSite dockSite)
    {
      Frame = new DocumentFrame();
      myDockSite = dockSite;
      myWindow = new Window {Title = title, Content = dockSite, Width = 1000, Height = 700};
      var closed = false;
      myWindow.Closed += (sender, args) =>
      {
        closed = true;
        Frame.Closed.Fire();
      };
      lifetime.AddAction(() =>
      {
        if (!closed && !myWindow.Dispatcher.HasShutdownStarted)
          myWindow.Close();
      });
    }

    public DocumentFrame Frame { get; private set; }

    public string Title
    {
      get { return myWindow.Title; }
      set { myWindow.Title = value; }
    }

    public EitherControl Content
    {
      get { return myContent; }
      set
      {
        myContent = value;
        myDockSite.Content = value.Control;
      }
    }

    public void Activate(bool focus)
    {
      myWindow.Show();
      if (focus)
        myWindow.Activate();
    }
  }

  [ShellComponent]
  public class TabWellDockingManager : ITabWellDockingManager, IActiProDockingManager
  {
    private IProperty<DockSite> myDockSite;

    /// <summary>
    /// Made on first use, so the manager needs no WPF until a window or a dock site is asked for.
    /// </summary>
    public IProperty<DockSite> DockSite
    {
      get { return myDockSite ?? (myDockSite = new Property<DockSite>("DockSite")); }
    }

    public FramedDocumentWindow CreateDocumentWindow(Lifetime lifetime, string title)
    {
      var dockSite = new DockSite();
      DockSite.SetValue(dockSite);
      return new FramedDocumentWindow(lifetime, title, dockSite);
    }
  }
}
