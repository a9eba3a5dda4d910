/*
 * Supplies an environment component of the command-line-to-logger type whose constructor always
 * passes its base a null product command line.
 */
using JetBrains.Annotations;
using JetBrains.Application;
using JetBrains.Application.Environment;

namespace JetBrains.dotCover.StandaloneRunner.Startup
{
  [PublicAPI, EnvironmentComponent, UsedImplicitly]
  internal class MockApplyCommandLineKeysToLogger : JetBrains.Application.ApplyCommandLineKeysToLogger
  {
    public MockApplyCommandLineKeysToLogger() : base(null)
    {
    }
  }
}
