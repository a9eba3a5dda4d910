/*
 * Exit menu command that asks the shell to shut the application down through the injected
 * ApplicationShutdownRequests component.
 */
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.Application.Environment;
using JetBrains.dotCover.Presentation.Infrastructure.Actions.Interface;
using JetBrains.UI.ActionsRevised;

namespace JetBrains.dotCover.StandaloneRunner.Components
{
  [Action("DotCoverExitApplication", "E&xit",
    Id = 249)]
  [NotTrackable]
  [TimeBombIndependent]
  [NotChecked]
  class ExitApplicationAction : ShellBasedAction<ApplicationShutdownRequests>
  {
    /// <summary>
    /// Always returns true and leaves the presentation as it is, so this code never disables or
    /// hides the item.
    /// </summary>
    public override bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate,
      ApplicationShutdownRequests routine)
    {
      return true;
    }

    public override void Execute(IDataContext context, DelegateExecute nextExecute, ApplicationShutdownRequests routine)
    {
      // Reports NoError as the shutdown status, which marks this as a normal user exit.
      routine.ShutdownRequested(ApplicationShutdownRequests.ShutdownErrorStatus.NoError);
    }
  }
}
