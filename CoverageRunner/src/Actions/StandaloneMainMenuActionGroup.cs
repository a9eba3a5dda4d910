/*
 * Builds the standalone main menu out of action groups. Each group's children are given by its
 * constructor parameters, which is why every body is empty. The top group takes the File, Help and
 * Internal groups. File holds the coverage provider group, the options and settings-layer dialogs,
 * and Exit. Help holds help, licence, product page, feedback, log, exception reporter and About
 * actions, with Separator parameters dividing them.
 */
using JetBrains.dotCover.Presentation.Infrastructure.Actions.Interface.Groups;
using JetBrains.dotCover.StandaloneRunner.Components;
using JetBrains.UI.ActionSystem.Actions;
using JetBrains.UI.ActionsRevised;
using JetBrains.UI.Options;
using JetBrains.UI.StdApplicationUI;
using JetBrains.UI.StdApplicationUI.About;

namespace JetBrains.dotCover.StandaloneRunner.Actions
{
  /// <summary>
  /// StandaloneRunnerTrait reports this group's Id constant as the main menu ID, which ties the
  /// group to the application's menu bar.
  /// </summary>
  [ActionGroup(MainMenuStandaloneActionGroup.Id)]
  internal class MainMenuStandaloneActionGroup : IAction
  {
    public const string Id = "DotCover.MainMenuStandalone";

    public MainMenuStandaloneActionGroup(FileStandaloneActionGroup fileStandaloneActionGroup,
      HelpStandaloneActionGroup helpStandaloneActionGroup, InternalStandaloneActionGroup internalStandaloneActionGroup)
    {
    }
  }

  [ActionGroup(ActionGroupInsertStyles.OnlyAfterToLeft,
    Id = 8955, Text = "&File")]
  internal class FileStandaloneActionGroup : IAction
  {
    /// <summary>
    /// Two separate Separator parameters are needed to place two dividers. The ampersand in Text
    /// marks the menu access key.
    /// </summary>
    public FileStandaloneActionGroup(CoverageProviderActionGroup coverageProviderActionGroup,
      Separator separator,
      ShowOptionsAction showOptionsAction,
      ShowSettingsLayersDialogAction showSettingsLayersDialogAction,
      Separator separator2,
      ExitApplicationAction exitApplicationAction)
    {
    }
  }

  [ActionGroup(ActionGroupInsertStyles.OnlyAfterToLeft,
    Id = 4658, Text = "&Help")]
  internal class HelpStandaloneActionGroup : IAction
  {
    public HelpStandaloneActionGroup(ShowHelpAction showHelpAction, Separator separator,
      ShowEnterLicenseAction showEnterLicenseAction, ProductPageAction productPageAction, SubmitFeedbackAction submitFeedbackAction,
      Separator separator2,
      ShowLogAction showLogAction,OpenExceptionReporterAction openExceptionReporterAction,
      Separator separator3, AboutBoxAction aboutBoxAction)
    {
    }
  }

  /// <summary>
  /// Marked InternalAction as well as ActionGroup. It wraps the shared InternalActionGroup under an
  /// Internal menu item.
  /// </summary>
  [ActionGroup(ActionGroupInsertStyles.OnlyAfterToLeft,
    Id = 9359, Text = "&Internal"), InternalAction]
  internal class InternalStandaloneActionGroup : IAction
  {
    public InternalStandaloneActionGroup(InternalActionGroup internalActionGroup)
    {
    }
  }
}
