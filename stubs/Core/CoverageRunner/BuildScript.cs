/*
 * Stand-in for the build-script and installer model that the coverage runner's build steps and
 * environment components use: application packages and their versions, the package specification
 * artifacts, the installation data, and the helper that builds the registry entries of a file
 * association. All of it is plain data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using JetBrains.Application.BuildScript;
using JetBrains.Application.BuildScript.Application;
using JetBrains.Application.Install;
using JetBrains.Application.Install.InstallationData;
using JetBrains.Util;

namespace JetBrains.Util
{
  public class JetSemanticVersion
  {
    public JetSemanticVersion(int major, int minor, int patch, int legacyRevision, string prereleaseMetadata)
    {
      Major = major;
      Minor = minor;
      Patch = patch;
      LegacyRevision = legacyRevision;
      PrereleaseMetadata = prereleaseMetadata;
    }

    public int Major { get; private set; }
    public int Minor { get; private set; }
    public int Patch { get; private set; }
    public int LegacyRevision { get; private set; }
    public string PrereleaseMetadata { get; private set; }
  }

  public class OnError
  {
    private readonly Action<string> myReport;

    private OnError(Action<string> report)
    {
      myReport = report;
    }

    public static OnError LogAlgorithmError(ILogger logger)
    {
      return new OnError(logger.Error);
    }

    public void Report(string message)
    {
      myReport(message);
    }
  }

  /// <summary>
  /// A path relative to some root; '/' and '\' both separate its parts.
  /// </summary>
  public class RelativePath
  {
    public static readonly RelativePath Empty = new RelativePath(new string[0]);

    private readonly string[] myParts;

    private RelativePath(string[] parts)
    {
      myParts = parts;
    }

    public static RelativePath Parse(string path)
    {
      return new RelativePath(path.Split(new[] {'/', '\\'}, StringSplitOptions.RemoveEmptyEntries));
    }

    public override string ToString()
    {
      return string.Join(Path.DirectorySeparatorChar.ToString(), myParts);
    }
  }
}

namespace JetBrains.Build
{
  [AttributeUsage(AttributeTargets.Method)]
  public class BuildStepAttribute : Attribute
  {
  }
}

namespace JetBrains.Application.BuildScript
{
  public class ApplicationPackageArtifact
  {
    public ApplicationPackageArtifact(string name, JetSemanticVersion version, IEnumerable<Assembly> assemblies)
    {
      Name = name;
      Version = version;
      Assemblies = assemblies.ToList();
    }

    public string Name { get; private set; }
    public JetSemanticVersion Version { get; private set; }
    public IList<Assembly> Assemblies { get; private set; }
  }

  public class BuildVersionSuffix
  {
    private readonly string myText;

    public BuildVersionSuffix(int patch, int legacyRevision, string prereleaseMetadata)
    {
      myText = patch + "." + legacyRevision + (string.IsNullOrEmpty(prereleaseMetadata) ? "" : "-" + prereleaseMetadata);
    }

    public override string ToString()
    {
      return myText;
    }
  }

  public class SubplatformName
  {
    public SubplatformName(RelativePath relativePath)
    {
      RelativePath = relativePath;
    }

    public RelativePath RelativePath { get; private set; }
  }
}

namespace JetBrains.Application.BuildScript.Application
{
  public class ApplicationPackages
  {
    public ApplicationPackages(IEnumerable<ApplicationPackageArtifact> packages)
    {
      Packages = packages.ToList();
    }

    public IList<ApplicationPackageArtifact> Packages { get; private set; }
  }

  public static class IApplicationPackageEx
  {
    /// <summary>
    /// The package that holds the assembly, or null; unless exactly one holds it, that is
    /// reported.
    /// </summary>
    public static ApplicationPackageArtifact FindPackageWithAssembly(IEnumerable<ApplicationPackageArtifact> packages, Assembly assembly, OnError onError)
    {
      var found = packages.Where(package => package.Assemblies.Contains(assembly)).ToList();
      if (found.Count != 1)
        onError.Report(string.Format("{0} packages hold the assembly {1}", found.Count, assembly.GetName().Name));
      return found.FirstOrDefault();
    }
  }
}

namespace JetBrains.Application.BuildScript.Solution
{
  public class ProductHomeDirArtifact
  {
  }
}

namespace JetBrains.Application.BuildScript.PackageSpecification
{
  public class JetPackageSpecificationArtifact
  {
    public JetPackageSpecificationArtifact(SubplatformName subplatformName, JetPackageMetadata metadata)
    {
      SubplatformName = subplatformName;
      Metadata = metadata;
    }

    public SubplatformName SubplatformName { get; private set; }
    public JetPackageMetadata Metadata { get; private set; }
  }

  public class JetPackageMetadata
  {
    public ProductInfo ProductInfo { get; set; }
    public JetSubplatformSpec Spec { get; set; }
    public JetSubplatformZoningSpecArtifact ZoningSpec { get; set; }
  }

  public class ProductInfo
  {
    public string ProductTechnicalName { get; set; }
    public string ProductPresentableName { get; set; }
    public string ProductDetails { get; set; }
    public DateTime BuildDate { get; set; }
    public string ProductUrl { get; set; }
    public string ProductTwitterUrl { get; set; }
    public string ProductUrlEvaluate { get; set; }
    public string CompanyName { get; set; }
    public string CompanyNameLegal { get; set; }
    public JetSemanticVersion Version { get; set; }
    public string VersionMarketingString { get; set; }
    public string Icon { get; set; }
  }

  public class JetSubplatformSpec
  {
    public string HostName { get; set; }
  }

  public class JetSubplatformZoningSpecArtifact
  {
    public string[] Activates { get; set; }
  }
}

namespace JetBrains.dotCover.Resources
{
  public class DotCoverHostProductInfo
  {
    public DotCoverHostProductInfo(HostInfo hostInfo, ApplicationPackages applicationPackages, ILogger logger)
    {
    }
  }
}

namespace JetBrains.dotCover.Resources.BuildScript
{
  public static class DotCoverConstants
  {
    public static readonly JetSemanticVersion ProductSemanticVersion = new JetSemanticVersion(10, 0, 0, 0, null);
  }
}

namespace JetBrains.Application.BuildScript.Install.Launcher
{
  public class StandaloneLauncherHostArtifact
  {
  }
}

namespace JetBrains.Application.Install
{
  public enum InstallationTargetDirRoot
  {
    LocalAppDataPrograms,
    CommonStartMenu
  }

  public enum InstallationMacroName
  {
    LocalAppData
  }

  public static class FileAssociationHelper
  {
    /// <summary>
    /// The per-user class keys that open files with the extension in the executable: the
    /// extension names a class for the application, and the class gives its description, its icon
    /// and the open command.
    /// </summary>
    public static Pair<IEnumerable<InstalledRegistryKey>, IEnumerable<InstalledRegistryValue>> RegisterApplicationAssociation(
      string applicationName, FileSystemPath executable, string extension, string description, int iconIndex)
    {
      const string classes = @"HKEY_CURRENT_USER\Software\Classes\";
      var progId = applicationName + extension;
      var classKey = classes + progId;
      var values = new[]
      {
        new InstalledRegistryValue(classes + extension, "", progId),
        new InstalledRegistryValue(classKey, "", description),
        new InstalledRegistryValue(classKey + @"\DefaultIcon", "", string.Format("\"{0}\",{1}", executable.FullPath, iconIndex)),
        new InstalledRegistryValue(classKey + @"\shell\open\command", "", string.Format("\"{0}\" \"%1\"", executable.FullPath))
      };
      var keys = values.Select(value => new InstalledRegistryKey(value.KeyPath)).ToArray();
      return Pair.Of<IEnumerable<InstalledRegistryKey>, IEnumerable<InstalledRegistryValue>>(keys, values);
    }
  }
}

namespace JetBrains.Application.Install.InstallationData
{
  public class InstalledFolder
  {
    /// <param name="relativeDir">The folder's place under the root; null for the root itself.</param>
    public InstalledFolder(string name, InstallationTargetDirRoot root, RelativePath relativeDir)
    {
      Name = name;
      Root = root;
      RelativeDir = relativeDir;
      Files = new List<InstalledShellLink>();
    }

    public string Name { get; private set; }
    public InstallationTargetDirRoot Root { get; private set; }
    public RelativePath RelativeDir { get; private set; }
    public IList<InstalledShellLink> Files { get; private set; }

    public InstalledFolder AddFile(InstalledShellLink file)
    {
      Files.Add(file);
      return this;
    }
  }

  public class InstalledShellLink
  {
    public InstalledShellLink(string name, InstallationTargetDirRoot root, RelativePath relativeDir, string target)
    {
      Name = name;
      Root = root;
      RelativeDir = relativeDir;
      Target = target;
    }

    public string Name { get; private set; }
    public InstallationTargetDirRoot Root { get; private set; }
    public RelativePath RelativeDir { get; private set; }
    public string Target { get; private set; }
  }

  public class InstalledRegistryKey
  {
    public InstalledRegistryKey(string path)
    {
      Path = path;
    }

    public string Path { get; private set; }
  }

  public class InstalledRegistryValue
  {
    public InstalledRegistryValue(string keyPath, string name, string value)
    {
      KeyPath = keyPath;
      Name = name;
      Value = value;
    }

    public string KeyPath { get; private set; }
    public string Name { get; private set; }
    public string Value { get; private set; }
  }
}
