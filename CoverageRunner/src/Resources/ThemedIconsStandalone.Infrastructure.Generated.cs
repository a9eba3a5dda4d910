/*
 * Declares an icon identifier for the General options page. A nested class marked with
 * CompiledIconClass holds a static IconId that points at entry 0 of a compiled XAML icon resource
 * under a fixed key, and the options page attribute refers to that nested type.
 */
using JetBrains.UI.Icons;
using JetBrains.UI.Icons.CompiledIcons;

namespace JetBrains.dotCover.StandaloneRunner.Resources
{
#pragma warning disable 0436  // type conflicts with imported type
  
  internal sealed class InfrastructurePrivateThemedIcons
  {
    public InfrastructurePrivateThemedIcons() {}
    
    [CompiledIconClass(@"dotCover.Shell;component/Resources/InfrastructureIcons/ThemedIcons.Infrastructure.Generated.Xaml", 0, @"JetBrainsDotCoverStandaloneRunnerResourcesInfrastructureGeneralOptionsPage")]
    internal sealed class GeneralOptionsPage : CompiledIconClass
    {
      /// <summary>
      /// The static field is set when the class is first used. Its resource path, index and key
      /// must match the attribute on the class.
      /// </summary>
      static internal IconId Id = new CompiledIconId(@"dotCover.Shell;component/Resources/InfrastructureIcons/ThemedIcons.Infrastructure.Generated.Xaml", 0, @"JetBrainsDotCoverStandaloneRunnerResourcesInfrastructureGeneralOptionsPage");
    }
  }
#pragma warning restore 0436
}
