/*
 * Provides the license entity for the standalone runner. At construction it finds the application
 * package that contains its own assembly, builds a version suffix from that package's patch,
 * legacy revision and prerelease metadata, and derives the product GUID from that suffix once.
 * Later reads of ProductGuid return the stored value.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.BuildScript;
using JetBrains.Application.BuildScript.Application;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.Environment;
using JetBrains.dotCover.Resources;
using JetBrains.Util;

namespace JetBrains.dotCover.StandaloneRunner.Startup
{
  [PublicAPI, EnvironmentComponent, UsedImplicitly]
  internal class StandaloneRunnerLicensedEntity : DotCoverLicensedEntity
  {
    [NotNull] private readonly string myProductGuid;

    public StandaloneRunnerLicensedEntity(
      [NotNull] IEnumerable<ApplicationPackageArtifact> applicationPackages,
      [NotNull] ILogger logger) : base(false)
    {
      if (applicationPackages == null) throw new ArgumentNullException("applicationPackages");
      if (logger == null) throw new ArgumentNullException("logger");

      // Lookup errors are reported through the given logger. If no package matches, construction
      // throws, so an entity without a product GUID never exists.
      var package = IApplicationPackageEx.FindPackageWithAssembly(
        applicationPackages, GetType().Assembly, OnError.LogAlgorithmError(logger));
      if (package == null)
        throw new ApplicationException("Current package not found");

      var versionInfo = package.Version;
      var buildVersionSuffix = new BuildVersionSuffix(
        versionInfo.Patch, versionInfo.LegacyRevision, versionInfo.PrereleaseMetadata);

      myProductGuid = CreateProductGuid(buildVersionSuffix);
    }

    public override string ProductGuid
    {
      get { return myProductGuid; }
    }

    public override IEnumerable<string> Signatures
    {
      get
      {
        return new[] {@"<license-signature>"};
      }
    }
  }
}
