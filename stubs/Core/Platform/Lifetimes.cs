/*
 * Stand-in for the platform's lifetimes: a lifetime collects the actions that end its
 * subscriptions and runs them, newest first, when its definition terminates.
 */
using System;
using System.Collections.Generic;
using JetBrains.DataFlow;

namespace JetBrains.DataFlow
{
  public class Lifetime
  {
    public static readonly Lifetime Eternal = new Lifetime();

    private readonly List<Action> myActions = new List<Action>();

    public bool IsTerminated { get; private set; }

    public void AddAction(Action action)
    {
      if (this == Eternal)
        return;
      lock (myActions)
      {
        if (!IsTerminated)
        {
          myActions.Add(action);
          return;
        }
      }
      action();
    }

    internal void Terminate()
    {
      Action[] actions;
      lock (myActions)
      {
        if (IsTerminated)
          return;
        IsTerminated = true;
        actions = myActions.ToArray();
        myActions.Clear();
      }
      for (var i = actions.Length - 1; i >= 0; i--)
        actions[i]();
    }
  }

  public class LifetimeDefinition : IDisposable
  {
    public LifetimeDefinition()
    {
      Lifetime = new Lifetime();
    }

    public Lifetime Lifetime { get; private set; }

    public void Terminate()
    {
      Lifetime.Terminate();
    }

    public void Dispose()
    {
      Terminate();
    }
  }

  public static class Lifetimes
  {
    /// <summary>
    /// The id is ignored in this stub; the platform keeps it as the nested lifetime's name for
    /// diagnostics. When its actions run does not depend on it.
    /// </summary>
    public static LifetimeDefinition Define(Lifetime parent, string id = null)
    {
      var definition = new LifetimeDefinition();
      parent.AddAction(definition.Terminate);
      return definition;
    }

    public static T Using<T>(Func<Lifetime, T> func)
    {
      using (var definition = new LifetimeDefinition())
        return func(definition.Lifetime);
    }
  }
}

namespace JetBrains.Util
{
  public sealed class TransientLifetime : IDisposable
  {
    private readonly LifetimeDefinition myDefinition = new LifetimeDefinition();

    public TransientLifetime(string name = null)
    {
    }

    public Lifetime Lifetime
    {
      get { return myDefinition.Lifetime; }
    }

    public static implicit operator Lifetime(TransientLifetime transientLifetime)
    {
      return transientLifetime.Lifetime;
    }

    public void Dispose()
    {
      myDefinition.Terminate();
    }
  }
}
