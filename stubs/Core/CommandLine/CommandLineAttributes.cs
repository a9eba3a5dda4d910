/*
 * Stand-in for the option attributes of the command-line parser that the console profiler
 * declares its command line with: keyed (/name=value, /name for a flag) and positional options,
 * the alternatives of an implicit group, the help keys and the examples shown in the help. Each
 * option turns its text into the field's value and tells why when it cannot.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using JetBrains.Util;

namespace JetBrains.Common.Util.Shell.CommanLineParser
{
  [AttributeUsage(AttributeTargets.Class)]
  public class HelpKeysAttribute : Attribute
  {
    internal static readonly string[] Keys = {"/?", "/h", "/help"};
  }

  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public class ExampleHelpInfoAttribute : Attribute
  {
    public ExampleHelpInfoAttribute(string title, string commandLine, int order)
    {
      Title = title;
      CommandLine = commandLine;
      Order = order;
    }

    public string Title { get; private set; }
    public string CommandLine { get; private set; }
    public int Order { get; private set; }
  }

  /// <summary>
  /// Marks a field as one alternative of the group; the fields sharing a group id exclude each
  /// other, and one of them must be chosen.
  /// </summary>
  [AttributeUsage(AttributeTargets.Field)]
  public class RequiredImplicitGroupAttribute : Attribute
  {
    public RequiredImplicitGroupAttribute(string groupId, string description, string name)
    {
      GroupId = groupId;
      Description = description;
      Name = name;
    }

    public string GroupId { get; private set; }
    public string Description { get; private set; }
    public string Name { get; private set; }
    public string GroupIdDescription { get; set; }
  }

  [AttributeUsage(AttributeTargets.Field)]
  public abstract class OptionAttribute : Attribute
  {
    protected OptionAttribute(int position, string name, string description)
    {
      Position = position;
      Name = name;
      Description = description;
    }

    protected OptionAttribute(string name, string description) : this(-1, name, description)
    {
    }

    public int Position { get; private set; }
    public string Name { get; private set; }
    public string Description { get; private set; }
    public bool Required { get; set; }
    public string ParamValueDescription { get; set; }
    public object DefaultValue { get; set; }

    internal bool IsKey
    {
      get { return Position < 0; }
    }

    internal string Label
    {
      get { return IsKey ? "/" + Name : "<" + Name + ">"; }
    }

    internal virtual string Usage
    {
      get { return IsKey ? Label + "=<" + (ParamValueDescription ?? Name) + ">" : Label; }
    }

    /// <summary>
    /// The value for the field; relative paths are taken from the given folder.
    /// </summary>
    internal virtual object Convert(string value, Type fieldType, FileSystemPath directory)
    {
      if (value == null)
        throw new CommandLineParserException(string.Format("{0} needs a value: {1}", Label, Usage));
      return ConvertValue(value, fieldType, directory);
    }

    protected abstract object ConvertValue(string value, Type fieldType, FileSystemPath directory);

    protected Exception Invalid(string value, string expected)
    {
      return new CommandLineParserException(string.Format("Invalid value '{0}' for {1}: {2} expected", value, Label, expected));
    }
  }

  public class StringOptionAttribute : OptionAttribute
  {
    public StringOptionAttribute(int position, string name, string description) : base(position, name, description)
    {
    }

    public StringOptionAttribute(string name, string description) : base(name, description)
    {
    }

    protected override object ConvertValue(string value, Type fieldType, FileSystemPath directory)
    {
      return value;
    }
  }

  public class IntOptionAttribute : OptionAttribute
  {
    public IntOptionAttribute(string name, string description) : base(name, description)
    {
    }

    protected override object ConvertValue(string value, Type fieldType, FileSystemPath directory)
    {
      int result;
      if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
        throw Invalid(value, "an integer");
      return result;
    }
  }

  public class BoolOptionAttribute : OptionAttribute
  {
    public BoolOptionAttribute(string name, string description) : base(name, description)
    {
    }

    internal override string Usage
    {
      get { return Label; }
    }

    internal override object Convert(string value, Type fieldType, FileSystemPath directory)
    {
      return value == null || (bool) ConvertValue(value, fieldType, directory);
    }

    protected override object ConvertValue(string value, Type fieldType, FileSystemPath directory)
    {
      bool result;
      if (!bool.TryParse(value, out result))
        throw Invalid(value, "true or false");
      return result;
    }
  }

  public class EnumOptionAttribute : OptionAttribute
  {
    public EnumOptionAttribute(string name, string description) : base(name, description)
    {
    }

    protected override object ConvertValue(string value, Type fieldType, FileSystemPath directory)
    {
      var names = Enum.GetNames(fieldType);
      var name = names.FirstOrDefault(n => string.Equals(n, value, StringComparison.OrdinalIgnoreCase));
      if (name == null)
        throw Invalid(value, "one of " + string.Join(", ", names).ToLowerInvariant());
      return Enum.Parse(fieldType, name);
    }
  }

  public abstract class FileSystemPathBaseAttribute : OptionAttribute
  {
    public enum Existence
    {
      Any,
      ShouldExist,
      MayBeDirectory
    }

    protected FileSystemPathBaseAttribute(int position, string name, string description) : base(position, name, description)
    {
    }

    protected FileSystemPathBaseAttribute(string name, string description) : base(name, description)
    {
    }

    /// <summary>
    /// ShouldExist: an existing file; MayBeDirectory: an existing file or folder.
    /// </summary>
    public Existence FileExistence { get; set; }

    protected override object ConvertValue(string value, Type fieldType, FileSystemPath directory)
    {
      var path = FileSystemPath.TryParse(value);
      if (path.IsNullOrEmpty())
        throw Invalid(value, "a path");
      path = FileSystemPath.Parse(Path.GetFullPath(Path.Combine(directory.FullPath, path.FullPath)));
      if (FileExistence == Existence.ShouldExist && !path.ExistsFile)
        throw new CommandLineParserException(string.Format("The file {0} given for {1} does not exist", path.QuoteIfNeeded(), Label));
      if (FileExistence == Existence.MayBeDirectory && !path.ExistsFile && !path.ExistsDirectory)
        throw new CommandLineParserException(string.Format("The path {0} given for {1} does not exist", path.QuoteIfNeeded(), Label));
      return path;
    }
  }

  public class FileSystemPathOptionAttribute : FileSystemPathBaseAttribute
  {
    public FileSystemPathOptionAttribute(int position, string name, string description) : base(position, name, description)
    {
    }

    public FileSystemPathOptionAttribute(string name, string description) : base(name, description)
    {
    }
  }

  public class CommandLineHelpShownException : Exception
  {
  }

  public class CommandLineParserException : Exception
  {
    public CommandLineParserException(string message) : base(message)
    {
    }
  }
}
