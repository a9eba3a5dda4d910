/*
 * Describes the standalone application to the shell: no command-line help text, not declared
 * single-instance, no main toolbar, and a main menu built from MainMenuStandaloneActionGroup.
 */
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.dotCover.StandaloneRunner.Actions;
using JetBrains.UI.RichText;

namespace JetBrains.dotCover.StandaloneRunner.Components
{
  [ShellComponent]
  internal class StandaloneRunnerTrait : IStandaloneApplicationTrait
  {
    #region Implementation of IStandaloneApplicationTrait

    [CanBeNull]
    public RichText CommandLineHelpText
    {
      get
      {
        return null;
      }
    }

    public bool IsSingleInstanceStandaloneProduct
    {
      get
      {
        return false;
      }
    }

    public string MainMenuActionID
    {
      get
      {
        // Returns the group's Id constant rather than a separate literal, so the menu link follows
        // any change to that ID.
        return MainMenuStandaloneActionGroup.Id;
      }
    }

    public string MainToolbarActionID
    {
      get
      {
        // Null means no main toolbar action ID is given.
        return null;
      }
    }

    #endregion
  }
}
