/*
 * A build step that produces install-time data: a start-menu shortcut to the running executable,
 * and registry entries that associate the snapshot extension with that executable. The
 * executable's file name is used for the installed folder, the shortcut target and the
 * association, so all three stay consistent. The step produces no launcher artifacts and returns
 * an empty array.
 */
using System.Linq;
using System.Reflection;
using JetBrains.Application.BuildScript.Install.Launcher;
using JetBrains.Application.Install;
using JetBrains.Application.Install.InstallationData;
using JetBrains.Build;
using JetBrains.Util;

namespace JetBrains.dotCover.StandaloneRunner.Startup
{
  public static class StandaloneRunnerInstaller
  {
    [BuildStep]
    public static StandaloneLauncherHostArtifact[] PrepareInstallerData(
      out InstalledFolder[] links, 
      out InstalledRegistryKey[] registryKeys,
      out InstalledRegistryValue[] registryValues)
    {
      var fsPath = FileSystemPathEx.GetPath(Assembly.GetExecutingAssembly());
      var lnkName = string.Format("{0} {1} {2}.lnk", "JetBrains", "dotCover", "10");
      links = new[]
              {
                new InstalledFolder(fsPath.Name, InstallationTargetDirRoot.LocalAppDataPrograms, null)
                  .AddFile(new InstalledShellLink(lnkName, InstallationTargetDirRoot.CommonStartMenu, RelativePath.Empty, fsPath.Name))
              };

      // The executable path starts from a local-app-data installation macro rather than from the
      // build machine's own path, and then takes the executable's file name.
      var exeFile = FileSystemPath.Parse($"$({InstallationMacroName.LocalAppData})").Combine(fsPath.Name);
      var registryEntities =
        FileAssociationHelper.RegisterApplicationAssociation(fsPath.Name, exeFile, ".dcvr", "dotCover Snapshot", 0);

      registryKeys = registryEntities.First.ToArray();
      registryValues = registryEntities.Second.ToArray();

      return EmptyArray<StandaloneLauncherHostArtifact>.Instance;
    }
  }
}
