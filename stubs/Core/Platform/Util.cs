/*
 * Stand-in for the platform's small utility types: a pair of values, dictionary and sequence
 * extensions, a shared empty array and a lazy-value factory.
 */
using System;
using System.Collections.Generic;

namespace JetBrains.Util
{
  public class Pair<T1, T2>
  {
    public Pair()
    {
    }

    public Pair(T1 first, T2 second)
    {
      First = first;
      Second = second;
    }

    public T1 First { get; private set; }
    public T2 Second { get; private set; }

    public override string ToString()
    {
      return string.Format("({0}, {1})", First, Second);
    }
  }

  public static class Pair
  {
    public static Pair<T1, T2> Of<T1, T2>(T1 first, T2 second)
    {
      return new Pair<T1, T2>(first, second);
    }
  }

  public static class CollectionUtil
  {
    /// <summary>
    /// The value under the key; when there is none, the factory's value is stored and returned.
    /// </summary>
    public static TValue GetOrCreateValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> factory)
    {
      TValue value;
      if (!dictionary.TryGetValue(key, out value))
        dictionary[key] = value = factory();
      return value;
    }

    public static TValue? TryGetValueNullable<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) where TValue : struct
    {
      TValue value;
      return dictionary.TryGetValue(key, out value) ? value : (TValue?) null;
    }

    public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
    {
      foreach (var item in items)
        action(item);
    }
  }

  public static class EmptyArray<T>
  {
    public static readonly T[] Instance = new T[0];
  }

  public static class Lazy
  {
    public static Lazy<T> Of<T>(Func<T> factory)
    {
      return new Lazy<T>(factory);
    }
  }
}
