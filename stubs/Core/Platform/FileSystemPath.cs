/*
 * Stand-in for the platform's file-system path type and its helpers, working on the real file
 * system of this machine.
 */
using System;
using System.IO;
using System.Reflection;
using JetBrains.DataFlow;

namespace JetBrains.Util
{
  public class FileSystemPath
  {
    public static readonly FileSystemPath Empty = new FileSystemPath("");

    private FileSystemPath(string path)
    {
      FullPath = path;
    }

    public string FullPath { get; private set; }

    public bool IsEmpty
    {
      get { return FullPath.Length == 0; }
    }

    public string Name
    {
      get { return Path.GetFileName(FullPath); }
    }

    public string NameWithoutExtension
    {
      get { return Path.GetFileNameWithoutExtension(FullPath); }
    }

    public string ExtensionNoDot
    {
      get { return Path.GetExtension(FullPath).TrimStart('.'); }
    }

    public FileSystemPath Directory
    {
      get { return Parse(Path.GetDirectoryName(FullPath) ?? ""); }
    }

    public bool ExistsFile
    {
      get { return !IsEmpty && File.Exists(FullPath); }
    }

    public bool ExistsDirectory
    {
      get { return !IsEmpty && System.IO.Directory.Exists(FullPath); }
    }

    public static FileSystemPath Parse(string path)
    {
      var result = TryParse(path);
      if (result == null)
        throw new ArgumentException(string.Format("'{0}' is not a valid path", path));
      return result;
    }

    /// <summary>
    /// Null for a string that cannot be a path; a trailing separator is dropped.
    /// </summary>
    public static FileSystemPath TryParse(string path)
    {
      if (path == null || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
        return null;
      if (path.Length == 0)
        return Empty;
      var trimmed = path.Length > 1 ? path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) : path;
      return new FileSystemPath(trimmed.Length == 0 ? path.Substring(0, 1) : trimmed);
    }

    public FileSystemPath Combine(string name)
    {
      return Parse(Path.Combine(FullPath, name));
    }

    public byte[] ReadAllBytes()
    {
      return File.ReadAllBytes(FullPath);
    }

    public string QuoteIfNeeded()
    {
      return FullPath.IndexOf(' ') >= 0 ? "\"" + FullPath + "\"" : FullPath;
    }

    public override string ToString()
    {
      return FullPath;
    }

    public override bool Equals(object obj)
    {
      var other = obj as FileSystemPath;
      return other != null && other.FullPath == FullPath;
    }

    public override int GetHashCode()
    {
      return FullPath.GetHashCode();
    }
  }

  public static class FileSystemPathEx
  {
    public static bool IsNullOrEmpty(this FileSystemPath path)
    {
      return path == null || path.IsEmpty;
    }

    public static FileSystemPath GetPath(this Assembly assembly)
    {
      return FileSystemPath.Parse(assembly.Location);
    }
  }

  public static class FileSystemPathHelper
  {
    /// <summary>
    /// The path made absolute against the current folder; null when it is not a path.
    /// </summary>
    public static FileSystemPath BuildAbsolutePath(string path)
    {
      var parsed = FileSystemPath.TryParse(path);
      if (parsed.IsNullOrEmpty())
        return parsed;
      return FileSystemPath.Parse(Path.GetFullPath(parsed.FullPath));
    }

    /// <summary>
    /// As BuildAbsolutePath, after dropping the quotes and blanks a command line may leave.
    /// </summary>
    public static FileSystemPath BuildAbsolutePathFromCommandLine(string path)
    {
      return path == null ? null : BuildAbsolutePath(path.Trim().Trim('"'));
    }
  }

  public static class FileSystemUtil
  {
    public static FileSystemPath GetCurrentDirectory()
    {
      return FileSystemPath.Parse(Environment.CurrentDirectory);
    }
  }

  public static class FileSystemDefinition
  {
    /// <summary>
    /// Creates a new file with a unique name in the folder; it is deleted when the lifetime ends.
    /// </summary>
    public static FileSystemPath CreateTemporaryFile(Lifetime lifetime, FileSystemPath directory, string extension, string prefix, string content)
    {
      if (directory.IsNullOrEmpty())
        directory = FileSystemPath.Parse(Path.GetTempPath());
      var file = directory.Combine(prefix + Guid.NewGuid().ToString("N") + extension);
      File.WriteAllText(file.FullPath, content ?? "");
      lifetime.AddAction(() => File.Delete(file.FullPath));
      return file;
    }
  }
}
