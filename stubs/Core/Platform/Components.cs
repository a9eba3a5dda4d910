/*
 * Stand-in for the platform's component model, used by the hosts of the coverage runner and of
 * the console profiler: the component and zone attributes, and one container that creates each
 * component once, its constructor arguments resolved by type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using JetBrains.DataFlow;

namespace JetBrains.Application
{
  [AttributeUsage(AttributeTargets.Class)]
  public class ShellComponentAttribute : Attribute
  {
  }
}

namespace JetBrains.Application.Environment
{
  [AttributeUsage(AttributeTargets.Class)]
  public class EnvironmentComponentAttribute : Attribute
  {
  }
}

namespace JetBrains.Application.BuildScript.Application.Zones
{
  public interface IZone
  {
  }

  public interface IRequire<T> where T : IZone
  {
  }

  public interface IActivate<T> where T : IZone
  {
    bool ActivatorEnabled();
  }

  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
  public class ZoneMarkerAttribute : Attribute
  {
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class ZoneActivatorAttribute : Attribute
  {
  }
}

namespace JetBrains.Application.BuildScript.Application
{
  public class HostInfo
  {
    private HostInfo(string hostName)
    {
      HostName = hostName;
    }

    public string HostName { get; private set; }

    public static HostInfo CreateForCurrentWave(string hostName)
    {
      return new HostInfo(hostName);
    }
  }
}

namespace JetBrains.Application.Components
{
  public interface IComponentContainer
  {
    T GetComponent<T>();
  }

  public class ComponentContainer : IComponentContainer
  {
    private readonly Lifetime myLifetime;
    private readonly List<Type> myComponentTypes;
    private readonly List<object> myInstances;
    private readonly Dictionary<Type, object> myCreated = new Dictionary<Type, object>();
    private readonly HashSet<Type> myCreating = new HashSet<Type>();

    public ComponentContainer(Lifetime lifetime, IEnumerable<Type> componentTypes, params object[] instances)
    {
      myLifetime = lifetime;
      myComponentTypes = componentTypes.ToList();
      myInstances = new List<object>(instances) {this};
    }

    /// <summary>
    /// The classes marked as shell or environment components in the given assemblies.
    /// </summary>
    public static IEnumerable<Type> ComponentTypes(IEnumerable<Assembly> assemblies)
    {
      return assemblies.SelectMany(LoadableTypes).Where(type => type.IsClass && !type.IsAbstract &&
        (type.IsDefined(typeof(ShellComponentAttribute), false) || type.IsDefined(typeof(Environment.EnvironmentComponentAttribute), false)));
    }

    /// <summary>
    /// The assemblies in the folder that load; the others are passed over.
    /// </summary>
    public static IEnumerable<Assembly> AssembliesInFolder(string directory)
    {
      var result = new List<Assembly>();
      foreach (var file in Directory.GetFiles(directory, "*.dll").Concat(Directory.GetFiles(directory, "*.exe")))
      {
        try
        {
          result.Add(Assembly.LoadFrom(file));
        }
        catch (BadImageFormatException)
        {
        }
        catch (FileLoadException)
        {
        }
      }
      return result;
    }

    public T GetComponent<T>()
    {
      return (T) GetComponent(typeof(T));
    }

    public object GetComponent(Type type)
    {
      lock (myCreated)
      {
        if (type == typeof(Lifetime))
          return myLifetime;
        var enumerable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>) ? type.GetGenericArguments()[0] : null;
        if (enumerable != null)
        {
          var all = myInstances.Where(enumerable.IsInstanceOfType).Concat(Candidates(enumerable).Select(Create)).ToList();
          var array = Array.CreateInstance(enumerable, all.Count);
          for (var i = 0; i < all.Count; i++)
            array.SetValue(all[i], i);
          return array;
        }
        var instance = myInstances.FirstOrDefault(type.IsInstanceOfType);
        if (instance != null)
          return instance;
        var candidates = Candidates(type).ToList();
        // A component that another candidate derives from is replaced by the derived one.
        candidates.RemoveAll(candidate => candidates.Any(other => other != candidate && candidate.IsAssignableFrom(other)));
        if (candidates.Count != 1)
          throw new InvalidOperationException(string.Format("{0} components implement {1}", candidates.Count, type.FullName));
        return Create(candidates[0]);
      }
    }

    /// <summary>
    /// Creates every component, as a host does at start.
    /// </summary>
    public void ComposeAll()
    {
      foreach (var type in myComponentTypes)
        GetComponent(type);
    }

    private IEnumerable<Type> Candidates(Type type)
    {
      return myComponentTypes.Where(type.IsAssignableFrom);
    }

    private object Create(Type type)
    {
      object component;
      if (myCreated.TryGetValue(type, out component))
        return component;
      if (!myCreating.Add(type))
        throw new InvalidOperationException("Circular component dependency on " + type.FullName);
      try
      {
        var constructor = type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
          .OrderByDescending(c => c.GetParameters().Length).First();
        var arguments = constructor.GetParameters().Select(parameter => GetComponent(parameter.ParameterType)).ToArray();
        component = constructor.Invoke(arguments);
        myCreated[type] = component;
        return component;
      }
      finally
      {
        myCreating.Remove(type);
      }
    }

    /// <summary>
    /// The types of the assembly that load; those that need a missing assembly are passed over.
    /// </summary>
    public static IEnumerable<Type> LoadableTypes(Assembly assembly)
    {
      try
      {
        return assembly.GetTypes();
      }
      catch (ReflectionTypeLoadException exception)
      {
        return exception.Types.Where(type => type != null);
      }
    }
  }
}
