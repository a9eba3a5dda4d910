/*
 * Stand-in for the platform's data flow: signals, properties with change events, a collection
 * that tells what is added and removed, and event arguments whose value one handler takes. Every
 * subscription ends with the lifetime it was made under.
 */
using System;
using System.Collections.Generic;

namespace JetBrains.DataFlow
{
  public interface ISignal<T>
  {
    void Advise(Lifetime lifetime, Action<T> handler);
    void Fire(T value);
  }

  public class Signal<T> : ISignal<T>
  {
    private readonly List<Action<T>> myHandlers = new List<Action<T>>();
    private readonly Action<Action<T>> myOnAdvise;

    /// <param name="onAdvise">Called with each new handler before it is subscribed.</param>
    public Signal(Action<Action<T>> onAdvise = null)
    {
      myOnAdvise = onAdvise;
    }

    public void Advise(Lifetime lifetime, Action<T> handler)
    {
      if (lifetime.IsTerminated)
        return;
      if (myOnAdvise != null)
        myOnAdvise(handler);
      lock (myHandlers)
        myHandlers.Add(handler);
      lifetime.AddAction(() =>
      {
        lock (myHandlers)
          myHandlers.Remove(handler);
      });
    }

    public void Fire(T value)
    {
      Action<T>[] handlers;
      lock (myHandlers)
        handlers = myHandlers.ToArray();
      foreach (var handler in handlers)
        handler(value);
    }
  }

  public interface ISimpleSignal
  {
    void Advise(Lifetime lifetime, Action handler);
    void Fire();
  }

  public class SimpleSignal : ISimpleSignal
  {
    private readonly Signal<bool> mySignal = new Signal<bool>();

    public SimpleSignal(string id = null)
    {
    }

    public void Advise(Lifetime lifetime, Action handler)
    {
      mySignal.Advise(lifetime, _ => handler());
    }

    public void Fire()
    {
      mySignal.Fire(true);
    }
  }

  public class PropertyChangedEventArgs<T>
  {
    /// <summary>
    /// In this stub the old value is dropped and HasNew is always true. The platform's arguments
    /// also carry the old value, and they can report that there is no new one.
    /// </summary>
    public PropertyChangedEventArgs(T oldValue, T newValue)
    {
      New = newValue;
    }

    public T New { get; private set; }

    public bool HasNew
    {
      get { return true; }
    }
  }

  public interface IProperty<T>
  {
    T Value { get; }
    void SetValue(T value);
    ISignal<PropertyChangedEventArgs<T>> Change { get; }
  }

  public class Property<T> : IProperty<T>
  {
    private readonly object myLock = new object();
    private T myValue;

    public Property(string id, T value = default(T))
    {
      myValue = value;
      Change = new Signal<PropertyChangedEventArgs<T>>();
    }

    public T Value
    {
      get { return myValue; }
    }

    public ISignal<PropertyChangedEventArgs<T>> Change { get; private set; }

    public void SetValue(T value)
    {
      T old;
      lock (myLock)
      {
        old = myValue;
        if (EqualityComparer<T>.Default.Equals(old, value))
          return;
        myValue = value;
      }
      Change.Fire(new PropertyChangedEventArgs<T>(old, value));
    }
  }

  public static class DataFlowEx
  {
    public static void Advise_HasNew<T>(this ISignal<PropertyChangedEventArgs<T>> signal, Lifetime lifetime, Action<PropertyChangedEventArgs<T>> handler)
    {
      signal.Advise(lifetime, args =>
      {
        if (args.HasNew)
          handler(args);
      });
    }

    /// <summary>
    /// Calls the handler for the current value and each later one that is not null, each call
    /// with a lifetime that ends when the value changes again.
    /// </summary>
    public static void ForEachValue_NotNull<T>(this IProperty<T> property, Lifetime lifetime, Action<Lifetime, T> handler) where T : class
    {
      LifetimeDefinition current = null;
      Action<T> take = value =>
      {
        if (current != null)
          current.Terminate();
        current = null;
        if (value == null)
          return;
        current = Lifetimes.Define(lifetime);
        handler(current.Lifetime, value);
      };
      property.Change.Advise(lifetime, args => take(args.New));
      take(property.Value);
    }

    public static IProperty<bool> CreateNot(this IProperty<bool> property, Lifetime lifetime)
    {
      var not = new Property<bool>("Not", !property.Value);
      property.Change.Advise(lifetime, args => not.SetValue(!args.New));
      not.SetValue(!property.Value);
      return not;
    }
  }

  public class AddRemoveEventArgs<T>
  {
    public AddRemoveEventArgs(T value, bool isAdding)
    {
      Value = value;
      IsAdding = isAdding;
    }

    public T Value { get; private set; }
    public bool IsAdding { get; private set; }

    public bool IsRemoving
    {
      get { return !IsAdding; }
    }
  }

  /// <summary>
  /// A thread-safe collection. A handler advised on AddRemove is first told of the items already
  /// there, as added.
  /// </summary>
  public class CollectionEvents<T>
  {
    private readonly List<T> myItems = new List<T>();

    public CollectionEvents(string id = null)
    {
      AddRemove = new Signal<AddRemoveEventArgs<T>>(handler =>
      {
        foreach (var item in ToArray())
          handler(new AddRemoveEventArgs<T>(item, true));
      });
    }

    public ISignal<AddRemoveEventArgs<T>> AddRemove { get; private set; }

    public void Add(T item)
    {
      lock (myItems)
        myItems.Add(item);
      AddRemove.Fire(new AddRemoveEventArgs<T>(item, true));
    }

    public bool Remove(T item)
    {
      lock (myItems)
        if (!myItems.Remove(item))
          return false;
      AddRemove.Fire(new AddRemoveEventArgs<T>(item, false));
      return true;
    }

    public T[] ToArray()
    {
      lock (myItems)
        return myItems.ToArray();
    }
  }

  /// <summary>
  /// Carries a value that exactly one handler takes; a second Take throws.
  /// </summary>
  public class ResponsibilityEventArgs<T>
  {
    private readonly T myValue;
    private int myTaken;

    public ResponsibilityEventArgs(T value)
    {
      myValue = value;
    }

    public bool IsTaken
    {
      get { return myTaken != 0; }
    }

    public T Take()
    {
      if (System.Threading.Interlocked.Exchange(ref myTaken, 1) != 0)
        throw new InvalidOperationException("The value has already been taken");
      return myValue;
    }
  }
}
