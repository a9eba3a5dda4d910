/*
 * Stand-in for the platform's host command line: the raw arguments, the /key and /key=value
 * switches and the other, non-keyed parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using JetBrains.Util;

namespace JetBrains.Application
{
  public interface ICommandLine
  {
    IList<string> Args { get; }
  }

  public interface IHostCommandLine : ICommandLine
  {
    FileSystemPath StartupDirectory { get; }
    IList<string> NonKeyedParameters { get; }
    bool IsKeyDefined(string key);
    string TryGetKeyValue(string key);
  }

  public class HostCommandLine : IHostCommandLine
  {
    /// <summary>
    /// A key's name holds letters, digits, '_' and '-' only, so an absolute path such as
    /// /tmp/a.txt stays a non-keyed parameter.
    /// </summary>
    private static readonly Regex ourKey = new Regex(@"^/([\w-]+)(?:=(.*))?$", RegexOptions.Singleline);

    private readonly Dictionary<string, string> myKeys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public HostCommandLine(FileSystemPath startupDirectory, string[] args)
    {
      StartupDirectory = startupDirectory;
      Args = args.ToList();
      NonKeyedParameters = new List<string>();
      foreach (var arg in args)
      {
        var match = ourKey.Match(arg);
        if (match.Success)
          myKeys[match.Groups[1].Value] = match.Groups[2].Success ? match.Groups[2].Value : null;
        else
          NonKeyedParameters.Add(arg);
      }
    }

    public IList<string> Args { get; private set; }
    public FileSystemPath StartupDirectory { get; private set; }
    public IList<string> NonKeyedParameters { get; private set; }

    public bool IsKeyDefined(string key)
    {
      return myKeys.ContainsKey(key);
    }

    public string TryGetKeyValue(string key)
    {
      string value;
      return myKeys.TryGetValue(key, out value) ? value : null;
    }
  }
}
