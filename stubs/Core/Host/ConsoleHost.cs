/*
 * Stand-in for the platform's console host that the console profiler starts in: a builder that
 * collects the arguments, the folder of the product's assemblies, the environment zone, the
 * greeting and the mix-ins; and the run, which prints the greeting, composes the components of
 * that folder's assemblies (those of the zone's own assemblies at start), calls the one static
 * [PublicStaticIntMain] method of the zone with its parameters resolved, and tells whether an
 * error was logged meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.Application;
using JetBrains.Application.BuildScript;
using JetBrains.Application.BuildScript.Application;
using JetBrains.Application.BuildScript.Application.Zones;
using JetBrains.Application.Components;
using JetBrains.Application.Environment;
using JetBrains.Application.Environment.HostParameters;
using JetBrains.Common.Util.Shell.ConsoleHelpers;
using JetBrains.DataFlow;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Common.Util.Shell
{
  /// <summary>
  /// Added to a host; reads what it needs from the components when the run is over.
  /// </summary>
  public interface IJetHostMixIn
  {
    void OnRunFinished(IComponentContainer container);
  }

  public class JetHost
  {
    internal string[] Args = new string[0];
    internal Lazy<ProductBinariesDirArtifact> Binaries;
    internal HostInfo HostInfo;
    internal Type Zone;
    internal Func<string> Greeting;
    internal readonly List<IJetHostMixIn> MixIns = new List<IJetHostMixIn>();

    public static JetHost New
    {
      get { return new JetHost(); }
    }

    public JetHost OnConsoleEngine(string[] args)
    {
      Args = args;
      return this;
    }

    public JetHost OnPackagesInFlatFolder(Lazy<ProductBinariesDirArtifact> binaries)
    {
      Binaries = binaries;
      return this;
    }

    public JetHost Hosted(HostInfo hostInfo, LogSubconfiguration log)
    {
      HostInfo = hostInfo;
      return this;
    }

    public JetHost InEnvironmentZone<TZone>() where TZone : IZone
    {
      Zone = typeof(TZone);
      return this;
    }

    public JetHost CustomConsoleGreeting(Func<string> greeting)
    {
      Greeting = greeting;
      return this;
    }

    public JetHost CustomAdd(IJetHostMixIn mixIn)
    {
      MixIns.Add(mixIn);
      return this;
    }
  }

  public class HostRunVerdict
  {
    private readonly bool myWithErrors;

    public HostRunVerdict(bool withErrors)
    {
      myWithErrors = withErrors;
    }

    public bool IsWithErrors()
    {
      return myWithErrors;
    }
  }

  public static class JetHostItems
  {
    public static HostRunVerdict CreateAndRun(JetHost host)
    {
      var errors = Logger.ErrorCount;
      var debug = Logger.Console.Debug;
      if (host.Greeting != null)
        Logger.Root.LogMessage(LoggingLevel.INFO, host.Greeting());
      using (var definition = Lifetimes.Define(Lifetime.Eternal))
      {
        ComponentContainer container = null;
        try
        {
          var commandLine = new HostCommandLine(FileSystemUtil.GetCurrentDirectory(), host.Args);
          var assemblies = ComponentContainer.AssembliesInFolder(host.Binaries.Value.Directory.FullPath).ToList();
          var product = assemblies.Where(assembly => InZone(assembly, host)).ToList();
          container = new ComponentContainer(definition.Lifetime, ComponentContainer.ComponentTypes(assemblies),
            commandLine, Logger.Root, new ConsoleApplicationExitCode(), new CompactConsoleLogger());
          // The components of the zone's assemblies are created at start, the others when needed.
          foreach (var type in ComponentContainer.ComponentTypes(product))
            container.GetComponent(type);
          var main = FindMain(host, product);
          main.Invoke(null, main.GetParameters().Select(parameter => container.GetComponent(parameter.ParameterType)).ToArray());
        }
        catch (Exception exception)
        {
          Logger.LogException(exception is TargetInvocationException && exception.InnerException != null ? exception.InnerException : exception);
        }
        finally
        {
          Logger.Console.Debug = debug;
        }
        if (container != null)
          host.MixIns.ForEach(mixIn => mixIn.OnRunFinished(container));
      }
      return new HostRunVerdict(Logger.ErrorCount > errors);
    }

    private static MethodInfo FindMain(JetHost host, IEnumerable<Assembly> assemblies)
    {
      var mains = assemblies.SelectMany(ComponentContainer.LoadableTypes).SelectMany(type => type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly))
        .Where(method => method.IsDefined(typeof(PublicStaticIntMainAttribute), false)).ToList();
      if (mains.Count != 1)
        throw new InvalidOperationException(string.Format("Host {0}: {1} methods marked [PublicStaticIntMain] in zone {2}", host.HostInfo != null ? host.HostInfo.HostName : "",
          mains.Count, host.Zone != null ? host.Zone.Name : "(any)"));
      return mains[0];
    }

    /// <summary>
    /// An assembly is in the host's environment zone when one of its zone markers requires it.
    /// </summary>
    private static bool InZone(Assembly assembly, JetHost host)
    {
      var required = host.Zone != null ? typeof(IRequire<>).MakeGenericType(host.Zone) : null;
      return required == null || ComponentContainer.LoadableTypes(assembly).Any(type => type.IsDefined(typeof(ZoneMarkerAttribute), false) && required.IsAssignableFrom(type));
    }
  }
}

namespace JetBrains.Common.Util
{
  public static class ConsoleHelpers
  {
    /// <summary>
    /// Holds the exit code the application set on ConsoleApplicationExitCode once the run is over.
    /// </summary>
    public class ExitCodeMixIn : Shell.IJetHostMixIn
    {
      public int ExitCode { get; private set; }

      public void OnRunFinished(IComponentContainer container)
      {
        ExitCode = container.GetComponent<ConsoleApplicationExitCode>().ExitCode;
      }
    }
  }
}

namespace JetBrains.Common.Util.Shell.ConsoleHelpers
{
  public class ConsoleApplicationExitCode
  {
    public int ExitCode { get; set; }
  }

  /// <summary>
  /// Debug turns the debug-level lines of the console log on or off.
  /// </summary>
  public class CompactConsoleLogger
  {
    public bool Debug
    {
      get { return Logger.Console.Debug; }
      set { Logger.Console.Debug = value; }
    }
  }
}

namespace JetBrains.Application.Environment
{
  /// <summary>
  /// Marks the static method a console host calls once the components are composed.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method)]
  public class PublicStaticIntMainAttribute : Attribute
  {
  }
}

namespace JetBrains.Application.Environment.HostParameters
{
  public class LogSubconfiguration
  {
    public static readonly LogSubconfiguration Generic = new LogSubconfiguration();
  }
}

namespace JetBrains.Application.BuildScript
{
  public class ProductBinariesDirArtifact
  {
    public ProductBinariesDirArtifact(FileSystemPath directory)
    {
      Directory = directory;
    }

    public FileSystemPath Directory { get; private set; }
  }

  /// <summary>
  /// The build properties stamped into an assembly as AssemblyMetadata items.
  /// </summary>
  public static class AssemblyBuildPropertiesEx
  {
    public static string GetAssemblyCustomBuildProperty_WaveMarketingName(this Assembly assembly)
    {
      return GetProperty(assembly, "WaveMarketingName");
    }

    public static string GetAssemblyCustomBuildProperty_SemanticVersion(this Assembly assembly)
    {
      return GetProperty(assembly, "SemanticVersion");
    }

    private static string GetProperty(Assembly assembly, string key)
    {
      var metadata = assembly.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == key);
      return metadata != null ? metadata.Value : null;
    }
  }
}
