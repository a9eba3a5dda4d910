/*
 * Stand-in for the options framework that the coverage runner declares its options pages with:
 * the page list and its catalog filter, the page attribute, the shared page bases, the updates
 * page component and the icon types the pages name. They are declarations only: no options dialog
 * is built here.
 */
using System;
using JetBrains.Application;
using JetBrains.Application.Catalogs.Filtering;
using JetBrains.Application.Components;
using JetBrains.Application.Environment.RunsProducts;
using JetBrains.DataFlow;
using JetBrains.UI.Options;

namespace JetBrains.Application
{
  [ShellComponent]
  public class ShellPartCatalogSet
  {
  }
}

namespace JetBrains.Application.Environment.RunsProducts
{
  [ShellComponent]
  public class ProductConfigurations
  {
  }
}

namespace JetBrains.Application.Catalogs.Filtering
{
  public abstract class CatalogAttributeFilter
  {
  }

  public class CatalogAttributeFilter<TAttribute> : CatalogAttributeFilter where TAttribute : Attribute
  {
  }
}

namespace JetBrains.UI.Options
{
  public interface IOptionPagesList
  {
  }

  public abstract class OptionPagesList : IOptionPagesList
  {
    protected OptionPagesList(ShellPartCatalogSet catalogSet, ProductConfigurations productConfigurations)
    {
    }

    protected abstract CatalogAttributeFilter CreateCatalogAttributeFilter();
  }

  public enum OptionPageNestingType
  {
    Group
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class OptionsPageAttribute : Attribute
  {
    /// <summary>
    /// In this stub the constructor drops the page id, name and icon type, and nothing here reads
    /// them back. The product's options page attribute keeps them.
    /// </summary>
    public OptionsPageAttribute(string id, string name, Type typeofIcon)
    {
    }

    public string ParentId { get; set; }
    public double Sequence { get; set; }
    public string HelpKeyword { get; set; }
    public OptionPageNestingType NestingType { get; set; }
    public bool IsAlignedWithParent { get; set; }
  }

  public class OptionsSettingsSmartContext
  {
  }
}

namespace JetBrains.UI.Options.OptionPages
{
  public abstract class AEmptyOptionsPage
  {
  }

  public abstract class SharedGeneralOptionsPageBase
  {
    protected SharedGeneralOptionsPageBase(Lifetime lifetime, OptionsSettingsSmartContext context, ProductConfigurations productConfigurations)
    {
    }
  }

  public abstract class EnvironmentGeneralPageIconsBase<TAutomation>
  {
    protected EnvironmentGeneralPageIconsBase(Lifetime lifetime, OptionsSettingsSmartContext context, IComponentContainer container)
    {
    }
  }
}

namespace JetBrains.UI.Options.Helpers
{
  public abstract class WebProxySettingsPageBase
  {
    protected WebProxySettingsPageBase(Lifetime lifetime, OptionsSettingsSmartContext context)
    {
    }
  }
}

namespace JetBrains.UI.Icons.Settings
{
  public class GeneralThemeSelectionControlAutomation
  {
  }
}

namespace JetBrains.UsageStatistics.OptionPages.ActivityTracking
{
  public abstract class ProductFeedbackPageBase
  {
    protected ProductFeedbackPageBase(Lifetime lifetime, OptionsSettingsSmartContext context)
    {
    }
  }
}

namespace JetBrains.UsageStatistics.Resources.UsageStatisticsThemedIcons
{
  public sealed class ProductUsagePage
  {
  }
}

namespace JetBrains.UI.Resources.OptionsThemedIcons
{
  public sealed class ConnectionSettings
  {
  }
}

namespace JetBrains.UI.Updates
{
  [ShellComponent]
  public class UpdatesManager
  {
  }

  /// <summary>
  /// Whether the updates page is offered; on until a product turns it off.
  /// </summary>
  public class UpdatesPageComponent
  {
    public UpdatesPageComponent(Lifetime lifetime, IOptionPagesList optionPagesList, UpdatesManager updatesManager)
    {
      IsEnabled = new Property<bool>("IsEnabled", true);
    }

    public IProperty<bool> IsEnabled { get; private set; }
  }
}

namespace JetBrains.UI.Icons
{
  public abstract class IconId
  {
  }
}

namespace JetBrains.UI.Icons.CompiledIcons
{
  public class CompiledIconId : IconId
  {
    public CompiledIconId(string resourcePath, int index, string key)
    {
    }
  }

  public abstract class CompiledIconClass
  {
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class CompiledIconClassAttribute : Attribute
  {
    public CompiledIconClassAttribute(string resourcePath, int index, string key)
    {
    }
  }
}
