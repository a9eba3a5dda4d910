/*
 * Defines the options dialog tree for the standalone runner. DotCoverOptionPagesList narrows the
 * shell catalog to pages that carry DotCoverOptionsPageAttribute. Each page attribute names its
 * parent and, for most pages, a Sequence that sets its position. Environment is the root, with
 * General, Feedback and Web Proxy Settings under it, and General holds two grouped sections.
 */
using JetBrains.Annotations;
using JetBrains.Application.Environment;
using JetBrains.Application.Environment.RunsProducts;
using JetBrains.Application.Catalogs.Filtering;
using JetBrains.Application;
using JetBrains.UI.Options.Helpers;
using JetBrains.UI.Options;
using JetBrains.UI.Options.OptionPages;
using JetBrains.DataFlow;
using JetBrains.UI.Icons.Settings;
using JetBrains.UsageStatistics.OptionPages.ActivityTracking;
using JetBrains.UsageStatistics.Resources.UsageStatisticsThemedIcons;
using JetBrains.UI.Resources.OptionsThemedIcons;
using JetBrains.dotCover.StandaloneRunner.Resources;

namespace JetBrains.dotCover.StandaloneRunner.Options
{
  [ShellComponent]
  class DotCoverOptionPagesList : OptionPagesList
  {
    public DotCoverOptionPagesList([NotNull] ShellPartCatalogSet catalogueSet, 
      [NotNull] ProductConfigurations productConfigurations)
      : base(catalogueSet, productConfigurations)
    { }

    /// <summary>
    /// The filter's type argument decides which attribute marks a page. A page tagged only with the
    /// plain OptionsPageAttribute is not an instance of the derived attribute, so this filter does
    /// not pick it up.
    /// </summary>
    protected override CatalogAttributeFilter CreateCatalogAttributeFilter()
    {
      return new CatalogAttributeFilter<DotCoverOptionsPageAttribute>();
    }
  }

  /// <summary>
  /// Exists as a distinct attribute type for the catalog filter. It passes id, name and icon type
  /// straight to the base attribute.
  /// </summary>
  internal class DotCoverOptionsPageAttribute : OptionsPageAttribute
  {
    public DotCoverOptionsPageAttribute([NotNull]string id, [NotNull]string name, System.Type typeofIcon)
      : base(id, name, typeofIcon)
    {}
  }

  /// <summary>
  /// Root page with no icon and no ParentId. It shows no content of its own and serves as the
  /// parent that the other pages reference through PageId.
  /// </summary>
  [DotCoverOptionsPage(PageId, "Environment", null)]
  internal class DotCoverEnvironmentOptionsPage: AEmptyOptionsPage
  {
    internal const string PageId = "StandaloneEnvironment";
  }

  /// <summary>
  /// Sits under Environment at Sequence 1, after General at Sequence 0. Its icon type comes from
  /// the usage statistics resources.
  /// </summary>
  [DotCoverOptionsPage(PageId, "Feedback", typeof (ProductUsagePage), ParentId = DotCoverEnvironmentOptionsPage.PageId, Sequence = 1)]
  internal class DotCoverFeedbackOptionsPage:ProductFeedbackPageBase
  {
    public const string PageId = "StandaloneFeedback";

    public DotCoverFeedbackOptionsPage(Lifetime lifetime,
      OptionsSettingsSmartContext optionsSettingsSmartContext)
      : base(lifetime, optionsSettingsSmartContext)
    {}
  }

  /// <summary>
  /// Sequence 0 places it first under Environment. Its icon is the nested type from
  /// InfrastructurePrivateThemedIcons, and HelpKeyword links it to a help topic.
  /// </summary>
  [DotCoverOptionsPage(PageId, "General", typeof(InfrastructurePrivateThemedIcons.GeneralOptionsPage), ParentId = DotCoverEnvironmentOptionsPage.PageId,
    Sequence = 0, HelpKeyword = "Reference__Options__Environment__General")]
  internal class DotCoverGeneralOptionsPage : AEmptyOptionsPage
  {
    public const string PageId = "StandaloneGeneral";
  }

  /// <summary>
  /// Uses PageId as both the id and the display name. It is nested as a group inside General,
  /// aligned with its parent, and placed after the shared general section by Sequence 1.
  /// </summary>
  [DotCoverOptionsPage(PageId, PageId, null,
    ParentId = DotCoverGeneralOptionsPage.PageId, NestingType = OptionPageNestingType.Group, IsAlignedWithParent = true,
    Sequence = 1)]
  internal class DotCoverIconsThemeOptionsPage : EnvironmentGeneralPageIconsBase<GeneralThemeSelectionControlAutomation>
  {
    public const string PageId = "StandaloneIconsTheme";

    public DotCoverIconsThemeOptionsPage([NotNull] Lifetime lifetime, OptionsSettingsSmartContext optionsSettingsSmartContext,
      JetBrains.Application.Components.IComponentContainer ccFactory)
      : base(lifetime, optionsSettingsSmartContext, ccFactory)
    { }
  }

  /// <summary>
  /// Shared general section, grouped inside General at Sequence 0 so that it comes before the icons
  /// theme group.
  /// </summary>
  [DotCoverOptionsPage("SharedGeneralOptionsPage", "SharedGeneralOptionsPage", null,
    ParentId = DotCoverGeneralOptionsPage.PageId, NestingType = OptionPageNestingType.Group, Sequence = 0)]
  public class DotCoverSharedGeneralOptionsPage : SharedGeneralOptionsPageBase
  {
    public DotCoverSharedGeneralOptionsPage(Lifetime lifetime,
      OptionsSettingsSmartContext optionsSettingsSmartContext, [NotNull] ProductConfigurations productConfigurations)
      : base(lifetime, optionsSettingsSmartContext, productConfigurations)
    { }
  }

  /// <summary>
  /// No Sequence is set, so its position among Environment's children is left to the options
  /// framework's default ordering.
  /// </summary>
  [DotCoverOptionsPage(PageId, "Web Proxy Settings",
    typeof(ConnectionSettings), ParentId = DotCoverEnvironmentOptionsPage.PageId, HelpKeyword = "Reference__Options__Environment__Web_Proxy_Settings")]
  internal class DotCoverWebProxySettingsOptionsPage : WebProxySettingsPageBase
  {
    public const string PageId = "StandaloneWebProxySettings";

    public DotCoverWebProxySettingsOptionsPage(Lifetime lifetime,
                                    OptionsSettingsSmartContext optionsSettingsSmartContext)
      : base(lifetime, optionsSettingsSmartContext)
    { }
  }
}
