/*
 * Stand-in for the attribute-driven command-line parser of the console profiler: it reads the
 * option attributes of the class it is given, fills that class's fields (readonly ones too) from
 * the command line, and writes the help from the same attributes. An implicit group takes the one
 * alternative the command line fits; the others stay null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using JetBrains.Application;
using JetBrains.Util;

namespace JetBrains.Common.Util.Shell.CommanLineParser
{
  public static class CommandLineParser
  {
    /// <summary>
    /// A /name or /name=value argument is a key only when some option declares the name, so an
    /// absolute path stays positional. With allowExtraArguments, positional arguments beyond the
    /// declared ones are passed over instead of refused.
    /// </summary>
    public static T Parse<T>(ICommandLine commandLine, bool allowExtraArguments)
    {
      var root = new Node(typeof(T));
      if (typeof(T).IsDefined(typeof(HelpKeysAttribute), false) &&
          commandLine.Args.Any(arg => HelpKeysAttribute.Keys.Contains(arg, StringComparer.OrdinalIgnoreCase)))
        throw new CommandLineHelpShownException();
      var hostCommandLine = commandLine as IHostCommandLine;
      var directory = hostCommandLine != null && !hostCommandLine.StartupDirectory.IsNullOrEmpty()
        ? hostCommandLine.StartupDirectory
        : FileSystemUtil.GetCurrentDirectory();
      var declared = new HashSet<string>(root.AllOptions().Where(o => o.Attribute.IsKey).Select(o => o.Attribute.Name));
      var keys = new List<KeyValuePair<string, string>>();
      var positional = new List<string>();
      foreach (var arg in commandLine.Args)
      {
        var name = KeyName(arg);
        if (name != null && declared.Contains(name))
          keys.Add(new KeyValuePair<string, string>(name, arg.Length > name.Length + 1 ? arg.Substring(name.Length + 2) : null));
        else
          positional.Add(arg);
      }
      var fits = new List<Attempt>();
      Attempt closest = null;
      foreach (var choice in root.Choices())
      {
        var attempt = new Attempt(root.Options.Concat(choice.SelectMany(a => a.Node.Options)).ToList(), choice, keys, positional, directory, allowExtraArguments);
        if (attempt.Error == null)
          fits.Add(attempt);
        else if (closest == null || attempt.Stage > closest.Stage)
          closest = attempt;
      }
      if (fits.Count == 0)
        throw new CommandLineParserException(closest.Error);
      if (fits.Count > 1)
        throw new CommandLineParserException("The command line fits more than one set of options");
      return (T) fits[0].Fill(root);
    }

    public static string GetHelp<T>(string programName)
    {
      var help = new StringBuilder();
      if (programName == null)
      {
        var entry = Assembly.GetEntryAssembly();
        programName = entry != null ? entry.GetName().Name : "";
      }
      help.AppendLine(string.Format("Usage: {0} <options>", programName));
      Describe(new Node(typeof(T)), help, "  ");
      if (typeof(T).IsDefined(typeof(HelpKeysAttribute), false))
        help.AppendLine("  " + string.Join(", ", HelpKeysAttribute.Keys) + "  show this help");
      foreach (var example in typeof(T).GetCustomAttributes<ExampleHelpInfoAttribute>(false).OrderBy(e => e.Order))
        help.AppendLine().AppendLine(example.Title).AppendLine("  " + example.CommandLine);
      return help.ToString();
    }

    private static void Describe(Node node, StringBuilder help, string indent)
    {
      foreach (var member in node.Members)
      {
        var option = member as Option;
        if (option != null)
        {
          var attribute = option.Attribute;
          help.Append(indent).Append(attribute.Usage);
          if (attribute.Description.Length > 0)
            help.Append("  ").Append(attribute.Description);
          if (attribute.Required)
            help.Append(" (required)");
          var path = attribute as FileSystemPathBaseAttribute;
          if (path != null && path.FileExistence != FileSystemPathBaseAttribute.Existence.Any)
            help.Append(" (must exist)");
          if (attribute.DefaultValue != null)
            help.Append(" (default: ").Append(attribute.DefaultValue).Append(')');
          help.AppendLine();
          continue;
        }
        var group = (List<Alternative>) member;
        var description = group.Select(a => a.Attribute.GroupIdDescription).FirstOrDefault(d => d != null);
        help.Append(indent).Append("One of ").Append(group[0].Attribute.GroupId).Append(": ").AppendLine(description);
        foreach (var alternative in group)
        {
          help.Append(indent).Append("  * ");
          if (alternative.Attribute.Name != null)
            help.Append(alternative.Attribute.Name).Append(": ");
          help.AppendLine(alternative.Attribute.Description);
          Describe(alternative.Node, help, indent + "    ");
        }
      }
    }

    private static string KeyName(string arg)
    {
      if (arg.Length < 2 || arg[0] != '/')
        return null;
      var end = arg.IndexOf('=');
      return arg.Substring(1, (end < 0 ? arg.Length : end) - 1);
    }

    private class Option
    {
      public FieldInfo Field;
      public OptionAttribute Attribute;
    }

    private class Alternative
    {
      public FieldInfo Field;
      public RequiredImplicitGroupAttribute Attribute;
      public Node Node;
    }

    /// <summary>
    /// The options and groups (lists of alternatives) of a class, in field order.
    /// </summary>
    private class Node
    {
      public readonly Type Type;
      public readonly List<object> Members = new List<object>();

      public Node(Type type)
      {
        Type = type;
        foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).OrderBy(f => f.MetadataToken))
        {
          var option = field.GetCustomAttribute<OptionAttribute>(false);
          if (option != null)
            Members.Add(new Option {Field = field, Attribute = option});
          var alternative = field.GetCustomAttribute<RequiredImplicitGroupAttribute>(false);
          if (alternative == null)
            continue;
          var group = Groups.FirstOrDefault(g => g[0].Attribute.GroupId == alternative.GroupId);
          if (group == null)
            Members.Add(group = new List<Alternative>());
          group.Add(new Alternative {Field = field, Attribute = alternative, Node = new Node(field.FieldType)});
        }
      }

      public IEnumerable<Option> Options
      {
        get { return Members.OfType<Option>(); }
      }

      private IEnumerable<List<Alternative>> Groups
      {
        get { return Members.OfType<List<Alternative>>(); }
      }

      public IEnumerable<Option> AllOptions()
      {
        return Options.Concat(Groups.SelectMany(g => g.SelectMany(a => a.Node.AllOptions())));
      }

      /// <summary>
      /// Every way to pick one alternative in each group, nested groups included.
      /// </summary>
      public List<List<Alternative>> Choices()
      {
        var result = new List<List<Alternative>> {new List<Alternative>()};
        foreach (var group in Groups)
          result = result.SelectMany(partial => group.SelectMany(alternative =>
            alternative.Node.Choices().Select(sub => partial.Concat(new[] {alternative}).Concat(sub).ToList()))).ToList();
        return result;
      }
    }

    /// <summary>
    /// The command line laid over one choice of alternatives. Stage tells how far it got: 0 a key
    /// the choice lacks, 1 too many positional arguments, 2 a required option missing, 3 a bad
    /// value, 4 fits.
    /// </summary>
    private class Attempt
    {
      private readonly List<Alternative> myChoice;
      private readonly Dictionary<FieldInfo, object> myValues = new Dictionary<FieldInfo, object>();

      public Attempt(List<Option> options, List<Alternative> choice, List<KeyValuePair<string, string>> keys, List<string> positional,
        FileSystemPath directory, bool allowExtraArguments)
      {
        myChoice = choice;
        var given = new Dictionary<Option, string>();
        foreach (var key in keys)
        {
          var option = options.FirstOrDefault(o => o.Attribute.IsKey && o.Attribute.Name == key.Key);
          if (option == null)
          {
            Error = string.Format("/{0} does not go with the other options given", key.Key);
            return;
          }
          given[option] = key.Value;
        }
        Stage = 1;
        var slots = options.Where(o => !o.Attribute.IsKey).OrderBy(o => o.Attribute.Position).ToList();
        if (positional.Count > slots.Count && !allowExtraArguments)
        {
          var unknown = positional.FirstOrDefault(arg => KeyName(arg) != null && KeyName(arg).All(c => char.IsLetterOrDigit(c) || c == '_' || c == '-'));
          Error = unknown != null ? "Unknown option " + unknown : "Unexpected argument " + positional[slots.Count];
          return;
        }
        for (var i = 0; i < slots.Count && i < positional.Count; i++)
          given[slots[i]] = positional[i];
        Stage = 2;
        var missing = options.FirstOrDefault(o => o.Attribute.Required && !given.ContainsKey(o));
        if (missing != null)
        {
          Error = string.Format("Missing {0} ({1})", missing.Attribute.Usage, missing.Attribute.Description);
          return;
        }
        Stage = 3;
        try
        {
          foreach (var pair in given)
            myValues[pair.Key.Field] = pair.Key.Attribute.Convert(pair.Value, pair.Key.Field.FieldType, directory);
        }
        catch (CommandLineParserException exception)
        {
          Error = exception.Message;
          return;
        }
        Stage = 4;
      }

      public int Stage { get; private set; }
      public string Error { get; private set; }

      public object Fill(Node node)
      {
        var target = Activator.CreateInstance(node.Type);
        foreach (var option in node.Options)
        {
          object value;
          if (myValues.TryGetValue(option.Field, out value) || (value = option.Attribute.DefaultValue) != null)
            option.Field.SetValue(target, value);
        }
        foreach (var alternative in myChoice.Where(a => a.Field.DeclaringType == node.Type))
          alternative.Field.SetValue(target, Fill(alternative.Node));
        return target;
      }
    }
  }
}
