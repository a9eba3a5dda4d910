/*
 * Stand-in for the desktop shell host that the coverage runner starts. It composes the components
 * of the program's folder with the shared component container (the folder is one application
 * package) and runs the WPF dispatcher until shutdown is requested.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using JetBrains.Application;
using JetBrains.Application.BuildScript;
using JetBrains.Application.BuildScript.Application;
using JetBrains.Application.Components;
using JetBrains.Application.Environment;
using JetBrains.Application.Environment.HostParameters;
using JetBrains.DataFlow;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.Standalone.TabWell.Shell.Host
{
  public class ShellBasedHost
  {
    private readonly Lifetime myLifetime;
    private readonly Type myZoneType;
    private readonly IHostCommandLine myCommandLine;
    private ComponentContainer myContainer;

    public ShellBasedHost(Lifetime lifetime, Type zoneType, IHostCommandLine commandLine, IJetHostMixin[] mixins)
    {
      myLifetime = lifetime;
      myZoneType = zoneType;
      myCommandLine = commandLine;
      // Work that components queue runs on this thread's dispatcher.
      SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher));
    }

    /// <summary>
    /// Built on the first call, with every component created.
    /// </summary>
    public IComponentContainer GetContainer()
    {
      if (myContainer != null)
        return myContainer;
      var assembly = myZoneType.Assembly;
      var name = assembly.GetName();
      var assemblies = ComponentContainer.AssembliesInFolder(assembly.GetPath().Directory.FullPath);
      var package = new ApplicationPackageArtifact(name.Name,
        new JetSemanticVersion(name.Version.Major, name.Version.Minor, name.Version.Build, name.Version.Revision, null), assemblies);
      myContainer = new ComponentContainer(myLifetime, ComponentContainer.ComponentTypes(assemblies), myCommandLine, Logger.Root,
        HostInfo.CreateForCurrentWave(name.Name), package, new ApplicationPackages(new[] {package}));
      myContainer.ComposeAll();
      return myContainer;
    }

    public void RunMessageLoop()
    {
      var dispatcher = Dispatcher.CurrentDispatcher;
      GetContainer().GetComponent<ApplicationShutdownRequests>().ShutdownRequests.Advise(myLifetime,
        status => dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal));
      Dispatcher.Run();
    }
  }
}
