/*
 * Stands in for the profiler's configuration model, used by the console profiler and the coverage
 * runner: what to profile (an application to start or a process to attach to), on which host, how
 * to measure, and the plain XML form of the same members that ReadFromXml reads: a
 * <ProfileConfiguration> root with HostParameters (Kind, resolved by the host manager), Info,
 * CoreOptions and one of StandaloneArgument (ProcessFilter children) or AttachArgument, each
 * attribute named after its member.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using JetBrains.Profiler.Configuration.HostParameters;
using JetBrains.Profiler.Configuration.Options;
using JetBrains.Profiler.Host;
using JetBrains.Profiler.Windows.Argument;
using JetBrains.Profiler.Windows.Info;
using JetBrains.Profiler.Windows.Options;

namespace JetBrains.Profiler
{
  public enum MeasureType
  {
    Sampling,
    Tracing,
    LineByLine
  }
}

namespace JetBrains.Profiler.Configuration
{
  public interface IArgument
  {
  }

  public interface IInfo
  {
  }

  public class ProfileConfiguration
  {
    public IHostParameters HostParameters { get; set; }
    public IInfo Info { get; set; }
    public CoreOptions CoreOptions { get; set; }
    public IArgument Argument { get; set; }

    public ProfileConfiguration()
    {
      CoreOptions = new CoreOptions();
    }

    public void ReadFromXml(IHostManager hostManager, XmlElement element)
    {
      if (element == null || element.Name != "ProfileConfiguration")
        throw new FormatException("The root element must be <ProfileConfiguration>");
      var host = element["HostParameters"];
      HostParameters = hostManager.CreateHostParameters(host == null ? "Local" : Attr(host, "Kind", "Local"));
      var info = element["Info"];
      Info = new PerformanceInfo
        {
          StartImmediately = info == null || bool.Parse(Attr(info, "StartImmediately", "true")),
          MeasureType = Enum<MeasureType>(Attr(info, "MeasureType", "Sampling"))
        };
      CoreOptions = new CoreOptions {ControlKind = Enum<ControlKind>(Attr(element["CoreOptions"], "ControlKind", "Normal"))};
      XmlElement argument;
      if ((argument = element["StandaloneArgument"]) != null)
      {
        var filters = new List<ProcessFilterArgument>();
        foreach (XmlElement filter in argument.GetElementsByTagName("ProcessFilter"))
          filters.Add(new ProcessFilterArgument
            {
              Active = bool.Parse(Attr(filter, "Active", "true")),
              ProcessNameFilter = Attr(filter, "ProcessNameFilter", "*"),
              Type = Enum<FilterType>(Attr(filter, "Type", "IncludeByName"))
            });
        var fileName = Attr(argument, "FileName", null);
        if (fileName == null)
          throw new FormatException("StandaloneArgument needs FileName");
        Argument = new StandaloneArgument
          {
            FileName = fileName,
            Arguments = Attr(argument, "Arguments", ""),
            WorkingDirectory = Attr(argument, "WorkingDirectory", null),
            Scope = new ScopeArgument {ProcessFilters = filters.ToArray()},
            ProfileChildProcesses = bool.Parse(Attr(argument, "ProfileChildProcesses", "false"))
          };
      }
      else if ((argument = element["AttachArgument"]) != null)
      {
        var processId = Attr(argument, "ProcessId", null);
        if (processId == null)
          throw new FormatException("AttachArgument needs ProcessId");
        Argument = new AttachArgument
          {
            ProcessId = int.Parse(processId),
            RuntimeVersion = Version.Parse(Attr(argument, "RuntimeVersion", "0.0"))
          };
      }
      else
        throw new FormatException("The configuration names no StandaloneArgument or AttachArgument");
    }

    private static string Attr(XmlElement element, string name, string defaultValue)
    {
      return element != null && element.HasAttribute(name) ? element.GetAttribute(name) : defaultValue;
    }

    private static T Enum<T>(string value) where T : struct
    {
      return (T) System.Enum.Parse(typeof(T), value, true);
    }
  }
}

namespace JetBrains.Profiler.Configuration.HostParameters
{
  public interface IHostParameters
  {
  }
}

namespace JetBrains.Profiler.Configuration.Options
{
  public class CoreOptions
  {
    public ControlKind ControlKind { get; set; }
  }
}

namespace JetBrains.Profiler.Windows.Options
{
  public enum ControlKind
  {
    Normal,
    ApiControl
  }
}

namespace JetBrains.Profiler.Windows.HostParameters
{
  public class LocalHostParameters : Configuration.HostParameters.IHostParameters
  {
  }
}

namespace JetBrains.Profiler.Windows.Info
{
  public class PerformanceInfo : Configuration.IInfo
  {
    public bool StartImmediately { get; set; }
    public MeasureType MeasureType { get; set; }
  }
}

namespace JetBrains.Profiler.Windows.Argument
{
  public enum FilterType
  {
    IncludeByName,
    ExcludeByName
  }

  public class ProcessFilterArgument
  {
    public bool Active { get; set; }
    public string ProcessNameFilter { get; set; }
    public FilterType Type { get; set; }
  }

  public class ScopeArgument
  {
    public ProcessFilterArgument[] ProcessFilters { get; set; }
  }

  public class StandaloneArgument : Configuration.IArgument
  {
    public string FileName { get; set; }
    public string Arguments { get; set; }
    public string WorkingDirectory { get; set; }
    public ScopeArgument Scope { get; set; }
    public bool ProfileChildProcesses { get; set; }
  }

  public class AttachArgument : Configuration.IArgument
  {
    public int ProcessId { get; set; }
    public Version RuntimeVersion { get; set; }
  }
}
