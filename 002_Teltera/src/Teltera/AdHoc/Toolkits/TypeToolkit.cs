/*
 * Generic helpers for enum parsing, copying dictionary keys and values to arrays, and Add and
 * TryGet variants on dictionaries with several keys or list values, plus numeric type checks. The
 * list-valued Add variants skip duplicate items, and the multi-key lookups take the first key, in
 * array order, that is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Teltera.AdHoc.Toolkits
{
  internal static class TypeToolkit
  {
    internal static T ParseEnum<T>(string value, T @default) where T : struct, IConvertible
    {
      if (!typeof(T).IsEnum) throw new ArgumentException("T must be an enumerated type.");
      // Only an exact, case-sensitive member name parses; numeric strings, combined flag names and
      // unknown names give the default.
      return string.IsNullOrEmpty(value) || !Enum.IsDefined(typeof(T), value) ? @default : (T)Enum.Parse(typeof(T), value);
    }

    internal static TKey[] ToArray<TKey, TValue>(Dictionary<TKey, TValue>.KeyCollection keys)
    {
      var result = new TKey[keys.Count];
      keys.CopyTo(result, 0);
      return result;
    }

    internal static TValue[] ToArray<TKey, TValue>(Dictionary<TKey, TValue>.ValueCollection values)
    {
      var result = new TValue[values.Count];
      values.CopyTo(result, 0);
      return result;
    }

    internal static void Add<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey[] keys, TValue value)
    {
      // Existing keys keep their current values.
      foreach (var key in keys.Where(key => !dictionary.ContainsKey(key)))
      {
        dictionary.Add(key, value);
      }
    }

    internal static void Add<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value, Func<TValue, bool> condition)
    {
      // An existing value is replaced only when the condition holds for it; a missing key is
      // always added.
      if (dictionary.ContainsKey(key) && condition(dictionary[key]))
      {
        dictionary[key] = value;
      }
      else if (!dictionary.ContainsKey(key))
      {
        dictionary.Add(key, value);
      }
    }

    internal static void Add<TKey, TValue>(this Dictionary<TKey, List<TValue>> dictionary, TKey key, TValue value)
    {
      if (dictionary.ContainsKey(key) && !dictionary[key].Contains(value))
      {
        dictionary[key].Add(value);
      }
      else if (!dictionary.ContainsKey(key))
      {
        dictionary.Add(key, new List<TValue> {value});
      }
    }

    internal static void Add<TKey, TValue>(this Dictionary<TKey, List<TValue>> dictionary, TKey[] keys, TValue value)
    {
      foreach (var key in keys)
      {
        dictionary.Add(key, value);
      }
    }

    internal static TValue Get<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey[] keys)
    {
      TValue result;
      dictionary.TryGet(keys, out result);
      return result;
    }

    internal static bool TryGet<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey[] keys, out TValue result)
    {
      // Keys are tried in array order and the first present one wins; with none present the
      // default is returned with false.
      foreach (var key in keys.Where(dictionary.ContainsKey))
      {
        result = dictionary[key];
        return true;
      }
      result = default(TValue);
      return false;
    }

    internal static bool TryGet<TKey, TValue>(this Dictionary<TKey, List<TValue>> dictionary, TKey key, out TValue item)
    {
      List<TValue> items;
      // An empty list counts as not found.
      if (dictionary.TryGet(new [] {key}, out items) && items.Count > 0)
      {
        item = items[0];
        return true;
      }
      item = default(TValue);
      return false;
    }

    internal static bool IsNumericType(Type type)
    {
      return type == typeof(decimal) || type == typeof(double) || type == typeof(float) || IsIntegerType(type);
    }

    internal static bool IsIntegerType(Type type)
    {
      return type == typeof(short) || type == typeof(int) || type == typeof(long) ||
             type == typeof(ushort) || type == typeof(uint) || type == typeof(ulong) ||
             type == typeof(byte) || type == typeof(sbyte);
    }

    internal static bool IsAboutZero(double value)
    {
      // double.Epsilon is the smallest positive double, so only 0 and -0 return true; NaN returns
      // false.
      return Math.Abs(value) < double.Epsilon;
    }
  }
}
