/*
 * Supplies the build with one package specification for the standalone subplatform. A static build
 * step returns a single artifact that joins the subplatform path with product metadata, a host
 * name and a zoning spec. The icon markup and the subplatform name are public static members, and
 * the build step reads both when it creates the artifact.
 */
using System;
using JetBrains.Application.BuildScript;
using JetBrains.Application.BuildScript.PackageSpecification;
using JetBrains.Application.BuildScript.Solution;
using JetBrains.Build;
using JetBrains.Util;
using JetBrains.dotCover.Resources.BuildScript;

namespace JetBrains.dotCover.StandaloneRunner.BuildScript
{
  public static class StandalonePackageSpecification
  {
  	/// <summary>
  	/// XAML markup for a DrawingBrush with Stretch set to Uniform, kept as a literal string and
  	/// handed unchanged to ProductInfo.Icon below. Any edit must leave it a complete XAML element,
  	/// with the presentation namespace declared on the root.
  	/// </summary>
  	public const string Icon = "  <DrawingBrush xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" Stretch=\"Uniform\">  <DrawingBrush.Drawing>    <DrawingGroup>      <DrawingGroup.Children>        <GeometryDrawing Brush=\"Transparent\" Geometry=\"F1 M 416,165.5L 384,165.5L 384,133.5L 416,133.5L 416,165.5 Z \"/>        <GeometryDrawing Brush=\"#FF242424\" Geometry=\"F1 M 412,149.5C 412,157.23 405.73,163.5 398,163.5C 390.27,163.5 384,157.23 384,149.5C 384,141.77 390.27,135.5 398,135.5C 405.73,135.5 412,141.77 412,149.5 Z \"/>        <GeometryDrawing Brush=\"#FFD964A2\" Geometry=\"F1 M 410,149.5C 410,156.127 404.627,161.5 398,161.5C 391.373,161.5 386,156.127 386,149.5C 386,142.873 391.373,137.5 398,137.5C 404.627,137.5 410,142.873 410,149.5 Z \"/>        <GeometryDrawing Brush=\"#FF242424\" Geometry=\"F1 M 410,165.5C 401.178,165.5 394,158.322 394,149.5C 394,140.678 401.178,133.5 410,133.5L 411,133.5C 413.758,133.5 416,135.742 416,138.5C 416,141.258 413.758,143.5 411,143.5L 410,143.5C 406.691,143.5 404,146.191 404,149.5C 404,152.809 406.691,155.5 410,155.5L 411,155.5C 413.758,155.5 416,157.742 416,160.5C 416,163.258 413.758,165.5 411,165.5L 410,165.5 Z \"/>        <GeometryDrawing Brush=\"#FFFFBF50\" Geometry=\"F1 M 411,157.5L 410,157.5C 405.582,157.5 402,153.92 402,149.5C 402,145.082 405.582,141.5 410,141.5L 411,141.5C 412.656,141.5 414,140.156 414,138.5C 414,136.844 412.656,135.5 411,135.5L 410,135.5C 402.27,135.5 396,141.77 396,149.5C 396,157.234 402.27,163.5 410,163.5L 411,163.5C 412.656,163.5 414,162.156 414,160.5C 414,158.844 412.656,157.5 411,157.5 Z \"/>      </DrawingGroup.Children>    </DrawingGroup>  </DrawingBrush.Drawing> </DrawingBrush>";

    /// <summary>
    /// The relative path is parsed once, when the type is initialised. The literal is verbatim, so
    /// the backslash is a path separator and not an escape. The same instance labels the artifact
    /// that GetArtifacts returns.
    /// </summary>
    public static readonly SubplatformName SubplatformName = new SubplatformName(RelativePath.Parse(@"dotCover\Standalone"));

    /// <summary>
    /// Marked as a build step, so the build infrastructure invokes it. The result is always a
    /// one-element array whose metadata is fixed. The exceptions are BuildDate, which reads the
    /// local clock when the step runs, and Version, which comes from a shared product constant.
    /// </summary>
    [BuildStep]
    public static JetPackageSpecificationArtifact[] GetArtifacts(ProductHomeDirArtifact productHomeDir)
    {
      // Activates is an empty array rather than null, so the zoning spec names no zones to
      // activate. HostName and ProductTechnicalName carry the same string.
      return new[]
               {
                 new JetPackageSpecificationArtifact(
                   SubplatformName,
                   new JetPackageMetadata
                     {
                       ProductInfo = new ProductInfo
                                       {
                                         ProductTechnicalName = "dotCover",
                                         ProductPresentableName = "dotCover",
                                         ProductDetails = ".NET unit test runner and code coverage tool. Its commands are available in ReSharper > Cover and ReSharper > Unit Tests menus",
                                         BuildDate = DateTime.Now,
                                         ProductUrl = "http://www.dotcover.example/",
                                         ProductTwitterUrl = "https://social.example/dotcover",
                                         ProductUrlEvaluate = "http://www.dotcover.example/download/",
                                         CompanyName = "JetBrains",
                                         CompanyNameLegal = "JetBrains s.r.o.",
                                         Version = DotCoverConstants.ProductSemanticVersion,
                                         VersionMarketingString = "10",
                                         Icon = Icon
                                       },
                       Spec = new JetSubplatformSpec
                                {
                                  HostName = "dotCover",
                                },
                       ZoningSpec = new JetSubplatformZoningSpecArtifact
                                      {
                                        Activates = new string[0],
                                      }
                     })
               };
    }
  }
}
