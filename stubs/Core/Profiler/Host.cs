/*
 * Stands in for the profiler's host layer used by the console profiler: the host manager that
 * turns host parameters into a host, and the local host, which lists the .NET processes that can
 * be attached (those whose memory maps hold the .NET runtime library, the version taken from that
 * library's folder) and starts profile sessions on this machine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Application;
using JetBrains.DataFlow;
using JetBrains.Profiler.Configuration;
using JetBrains.Profiler.Configuration.HostParameters;
using JetBrains.Profiler.Launcher;
using JetBrains.Profiler.Util;
using JetBrains.Profiler.Windows;
using JetBrains.Profiler.Windows.HostParameters;

namespace JetBrains.Profiler.Host
{
  public interface IHostManager
  {
    IHostParameters CreateHostParameters(string kind);
    IHost CreateHost(IHostParameters hostParameters, Lifetime lifetime);
  }

  [ShellComponent]
  public class HostManager : IHostManager
  {
    public IHostParameters CreateHostParameters(string kind)
    {
      if (string.Equals(kind, "Local", StringComparison.OrdinalIgnoreCase))
        return new LocalHostParameters();
      throw new NotSupportedException(string.Format("Unknown host kind '{0}'", kind));
    }

    public IHost CreateHost(IHostParameters hostParameters, Lifetime lifetime)
    {
      if (hostParameters is LocalHostParameters)
        return new LocalHost(lifetime);
      throw new NotSupportedException("No host for the parameters " + hostParameters);
    }
  }

  public static class HostUtil
  {
    public static IHost CreateHost(IHostParameters hostParameters, Lifetime lifetime, IHostManager hostManager)
    {
      return hostManager.CreateHost(hostParameters, lifetime);
    }
  }

  public interface IHost
  {
    IList<ProcessToAttach> GetProcessesToAttach();
    HostProfile CreateProfile(ProfileConfiguration configuration);
  }

  public class ProcessToAttach
  {
    public int ProcessId { get; set; }
    public string Name { get; set; }
    public IList<Version> RuntimeVersions { get; set; }
  }
}

namespace JetBrains.Profiler.Windows
{
  public class LocalHost : Host.IHost
  {
    private readonly Lifetime myLifetime;

    public LocalHost(Lifetime lifetime)
    {
      myLifetime = lifetime;
    }

    public IList<Host.ProcessToAttach> GetProcessesToAttach()
    {
      var result = new List<Host.ProcessToAttach>();
      foreach (var pid in ProcFs.Pids())
      {
        var versions = new List<Version>();
        foreach (var file in ProcFs.ReadMappedFiles(pid).Where(f => f.EndsWith("/libcoreclr.so")))
        {
          // e.g. .../shared/Microsoft.NETCore.App/10.0.1/libcoreclr.so; a preview suffix is dropped.
          Version version;
          if (Version.TryParse(Path.GetFileName(Path.GetDirectoryName(file)).Split('-')[0], out version) && !versions.Contains(version))
            versions.Add(version);
        }
        if (versions.Count > 0)
          result.Add(new Host.ProcessToAttach {ProcessId = pid, Name = ProcFs.ReadName(pid), RuntimeVersions = versions});
      }
      return result;
    }

    public HostProfile CreateProfile(ProfileConfiguration configuration)
    {
      return new HostProfile(myLifetime, configuration);
    }
  }
}
