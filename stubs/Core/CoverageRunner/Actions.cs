/*
 * Stand-in for the action system that the coverage runner's main menu and Exit command are
 * declared with: the action and group attributes, the data context, the update and execute
 * delegates, the shell-based action base, and the shared actions and groups that its menu groups
 * take as children. They are declarations only.
 */
using System;
using JetBrains.ActionManagement;
using JetBrains.Application.DataContext;
using JetBrains.UI.ActionsRevised;

namespace JetBrains.UI.ActionsRevised
{
  public interface IAction
  {
  }

  public enum ActionGroupInsertStyles
  {
    OnlyAfterToLeft
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class ActionGroupAttribute : Attribute
  {
    public ActionGroupAttribute(string id)
    {
    }

    public ActionGroupAttribute(ActionGroupInsertStyles insertStyles)
    {
    }

    public int Id { get; set; }
    public string Text { get; set; }
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class ActionAttribute : Attribute
  {
    public ActionAttribute(string actionId, string text)
    {
    }

    public int Id { get; set; }
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class InternalActionAttribute : Attribute
  {
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class TimeBombIndependentAttribute : Attribute
  {
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class NotCheckedAttribute : Attribute
  {
  }
}

namespace JetBrains.ActionManagement
{
  [AttributeUsage(AttributeTargets.Class)]
  public class NotTrackableAttribute : Attribute
  {
  }

  public class ActionPresentation
  {
  }

  public delegate bool DelegateUpdate();

  public delegate void DelegateExecute();
}

namespace JetBrains.Application.DataContext
{
  public interface IDataContext
  {
  }
}

namespace JetBrains.dotCover.Presentation.Infrastructure.Actions.Interface
{
  /// <summary>
  /// An action that works on one shell component, handed to it with each update and execution.
  /// </summary>
  public abstract class ShellBasedAction<TComponent> : IAction
  {
    public abstract bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate, TComponent component);

    public abstract void Execute(IDataContext context, DelegateExecute nextExecute, TComponent component);
  }
}

namespace JetBrains.dotCover.Presentation.Infrastructure.Actions.Interface.Groups
{
  public class CoverageProviderActionGroup : IAction
  {
  }
}

namespace JetBrains.UI.ActionSystem.Actions
{
  public class Separator : IAction
  {
  }

  public class InternalActionGroup : IAction
  {
  }
}

namespace JetBrains.UI.Options
{
  public class ShowOptionsAction : IAction
  {
  }

  public class ShowSettingsLayersDialogAction : IAction
  {
  }
}

namespace JetBrains.UI.StdApplicationUI
{
  public class ShowHelpAction : IAction
  {
  }

  public class ShowEnterLicenseAction : IAction
  {
  }

  public class ProductPageAction : IAction
  {
  }

  public class SubmitFeedbackAction : IAction
  {
  }

  public class ShowLogAction : IAction
  {
  }

  public class OpenExceptionReporterAction : IAction
  {
  }
}

namespace JetBrains.UI.StdApplicationUI.About
{
  public class AboutBoxAction : IAction
  {
  }
}
