/*
 * Supplies the host product-info environment component for the standalone runner. It passes the
 * host info, application packages and logger unchanged to its base and adds nothing of its own.
 */
using JetBrains.Annotations;
using JetBrains.Application.BuildScript.Application;
using JetBrains.Application.Environment;
using JetBrains.dotCover.Resources;
using JetBrains.Util;

namespace JetBrains.dotCover.StandaloneRunner.Startup
{
  [PublicAPI, EnvironmentComponent, UsedImplicitly]
  internal class StandaloneRunnerHostProductInfo : DotCoverHostProductInfo
  {
    public StandaloneRunnerHostProductInfo([NotNull] HostInfo hostInfo, [NotNull] ApplicationPackages apppkgs,
                                           [NotNull] ILogger logger) : base(hostInfo, apppkgs, logger)
    {
    }
  }
}
