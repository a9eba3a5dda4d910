/*
 * Opens workspace presentations as document windows in the docking manager. Each request runs
 * through the shell's reentrancy guard and gets a child lifetime of the component's lifetime. The
 * presentation, the window and its title subscription all live on that child lifetime. Closing the
 * window's frame notifies the presenter and then ends the child lifetime.
 */
using System;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.DataFlow;
using JetBrains.dotCover.Presentation.SnapshotCore.Services.Interface;
using JetBrains.Standalone.TabWell.StdApplicationUI.Docking;
using JetBrains.UI.Application;
using JetBrains.UI.CrossFramework;
using JetBrains.Util.Threading.Tasks;

namespace JetBrains.dotCover.StandaloneRunner.Components
{
  [PublicAPI, ShellComponent]
  internal class StandaloneRunnerWorkspaceToolWindowManager : IWorkspaceToolWindowManager
  {
    [NotNull] private readonly ITabWellDockingManager myDockingManager;
    [NotNull] private readonly IUIApplication myUIApplication;
    [NotNull] private readonly Lifetime myLifetime;

    public StandaloneRunnerWorkspaceToolWindowManager(
      [NotNull] Lifetime lifetime, 
      [NotNull] ITabWellDockingManager dockingManager, 
      [NotNull] IUIApplication uiApplication)
    {
      if (lifetime == null) throw new ArgumentNullException("lifetime");
      if (dockingManager == null) throw new ArgumentNullException("dockingManager");
      if (uiApplication == null) throw new ArgumentNullException("uiApplication");
      myLifetime = lifetime;
      myDockingManager = dockingManager;
      myUIApplication = uiApplication;
    }

    public void ShowWorkspaceToolWindow(Func<Lifetime, IWorkspacePresentation> createContent)
    {
      // The window is created inside ExecuteOrQueue, so callers cannot assume it already exists
      // when this method returns.
      myUIApplication.ShellLocks.ReentrancyGuard.ExecuteOrQueue(
        "StandaloneRunnerWorkspaceToolWindowManager.ShowWorkspaceToolWindow",
        () =>
          {
            var lifetimeDefinition = Lifetimes.Define(myLifetime);
            IWorkspacePresentation content = createContent(lifetimeDefinition.Lifetime);
            FramedDocumentWindow documentWindow = myDockingManager.CreateDocumentWindow(
              lifetimeDefinition.Lifetime, content.Presenter.PresentableName);
            // Keeps the window title in step with the presenter's name until the child lifetime
            // ends.
            content.Presenter.PresentableNameChanged.Advise(lifetimeDefinition.Lifetime, () =>
              documentWindow.Title = content.Presenter.PresentableName);
            documentWindow.Content = new EitherControl(content.View.Control);
            documentWindow.Activate(true);
            documentWindow.Frame.Closed.Advise(lifetimeDefinition.Lifetime, () =>
            {
              // OnBeforeClosed runs before Terminate so the presenter is told while everything
              // bound to the lifetime is still alive.
              content.Presenter.OnBeforeClosed();
              lifetimeDefinition.Terminate();
            });
          });
    }
  }
}
