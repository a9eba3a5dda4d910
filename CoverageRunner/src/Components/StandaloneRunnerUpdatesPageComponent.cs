/*
 * Keeps the inherited updates options page component but sets its IsEnabled value to false once
 * the base constructor has run. During its own construction the base therefore sees the default
 * value, and false from then on.
 */
using JetBrains.Annotations;
using JetBrains.DataFlow;
using JetBrains.Application;
using JetBrains.UI.Options;
using JetBrains.UI.Updates;

namespace JetBrains.dotCover.StandaloneRunner.Components
{
  [ShellComponent]
  class StandaloneRunnerUpdatesPageComponent : UpdatesPageComponent
  {
    public StandaloneRunnerUpdatesPageComponent([NotNull] Lifetime lifetime,
      [NotNull] IOptionPagesList optionPagesList, [NotNull] UpdatesManager updatesManager)
      : base(lifetime, optionPagesList, updatesManager)
    {
      IsEnabled.SetValue(false);
    }
  }
}
