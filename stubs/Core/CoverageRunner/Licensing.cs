/*
 * Stand-in for the licensing the coverage runner builds on: the licence check component, the
 * licence checker facade its own facade derives from, the updates tracker, and the licensed-entity
 * base. The licence check stays in force: no licence is registered here, so the check refuses and
 * every licence-gated action stops at it.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using JetBrains.Application;
using JetBrains.Application.BuildScript;
using JetBrains.Application.License2;
using JetBrains.Application.Settings;
using JetBrains.DataFlow;
using JetBrains.dotCover.Core.Infrastructure.Model;
using JetBrains.dotCover.Core.Infrastructure.Model.Interface;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Application.License2
{
  public enum LicenseMode
  {
    Unlicensed,
    Licensed
  }

  public interface ILicense2CheckComponent
  {
    bool CheckLicense(out string reason);
  }

  [ShellComponent]
  public class License2CheckComponent : ILicense2CheckComponent
  {
    public bool CheckLicense(out string reason)
    {
      reason = "no licence is registered for this product";
      return false;
    }
  }
}

namespace JetBrains.dotCover.Core.Infrastructure.Model.Interface
{
  public interface ILicenseCheckerFacade
  {
    bool CheckLicenseIsValid();
  }

  public interface IDotCoverUpdatesTracker
  {
    void CheckForUpdates(DotCoverApplicationMode applicationMode, LicenseMode licenseMode, Action<string[]> onUpdatesFound);
  }
}

namespace JetBrains.dotCover.Core.Infrastructure.Model
{
  public enum DotCoverApplicationMode
  {
    Standalone
  }

  /// <summary>
  /// Asks the licence check component. A refusal is logged as a warning and is followed by a
  /// check for updates, since a newer build may be what the licence covers.
  /// </summary>
  public abstract class LicenseCheckerFacade : ILicenseCheckerFacade
  {
    private readonly ILicense2CheckComponent myLicenseCheckComponent;

    protected LicenseCheckerFacade(Lifetime lifetime, ILicense2CheckComponent licenseCheckComponent,
      ISettingsStore settingsStore, ICommandLine commandLine)
    {
      myLicenseCheckComponent = licenseCheckComponent;
    }

    public bool CheckLicenseIsValid()
    {
      string reason;
      if (myLicenseCheckComponent.CheckLicense(out reason))
        return true;
      Logger.Root.LogMessage(LoggingLevel.WARN, "The licence is not valid: " + reason);
      CheckForUpdates();
      return false;
    }

    protected LicenseMode GetLicenseMode()
    {
      string reason;
      return myLicenseCheckComponent.CheckLicense(out reason) ? LicenseMode.Licensed : LicenseMode.Unlicensed;
    }

    protected abstract void CheckForUpdates();
  }

  /// <summary>
  /// There is no update server here, so a check finds no updates and says so in the log.
  /// </summary>
  [ShellComponent]
  public class DotCoverUpdatesTracker : IDotCoverUpdatesTracker
  {
    public void CheckForUpdates(DotCoverApplicationMode applicationMode, LicenseMode licenseMode, Action<string[]> onUpdatesFound)
    {
      Logger.Root.LogMessage(LoggingLevel.INFO,
        string.Format("No updates found for the {0} product ({1}): no update server is set up", applicationMode, licenseMode));
    }
  }
}

namespace JetBrains.dotCover.Resources
{
  public abstract class DotCoverLicensedEntity
  {
    protected DotCoverLicensedEntity(bool isInternal)
    {
    }

    public abstract string ProductGuid { get; }
    public abstract IEnumerable<string> Signatures { get; }

    /// <summary>
    /// The same version suffix always gives the same GUID: the GUID is a hash of it.
    /// </summary>
    protected static string CreateProductGuid(BuildVersionSuffix suffix)
    {
      using (var md5 = MD5.Create())
        return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes("dotCover " + suffix))).ToString("B").ToUpperInvariant();
    }
  }
}
