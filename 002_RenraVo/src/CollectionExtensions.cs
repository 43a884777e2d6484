/*
 * Collection helpers (null-safe checks, functional helpers, list and dictionary shortcuts).
 * Global, so that CollectionExtensions.xyz(..) binds here and not to .NET's
 * System.Collections.Generic.CollectionExtensions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class CollectionExtensions {
    public static bool isNullOrEmpty<T>(this IEnumerable<T> c) {
        return c == null || !c.Any();
    }

    public static IEnumerable<T> Filter<T>(this IEnumerable<T> c, Func<T, bool> filter) {
        return c.Where(filter);
    }

    public static IEnumerable<R> Map<T, R>(this IEnumerable<T> c, Func<T, R> map) {
        return c.Select(map);
    }

    public static void ForEach<T>(this IEnumerable<T> c, Action<T> action) {
        foreach (var x in c) action(x);
    }

    public static T ReduceFold<T>(this IEnumerable<T> c, Func<T, T, T> fold) {
        return c.Aggregate(fold);
    }

    public static void AddRange<T>(this ICollection<T> c, IEnumerable<T> items) {
        foreach (var x in items) c.Add(x);
    }

    public static void RemoveAll<T>(this ICollection<T> c, IEnumerable<T> items) {
        foreach (var x in items.ToList()) c.Remove(x);
    }

    /// <summary> Adds or replaces all entries of other. </summary>
    public static void AddRange<K, V>(this IDictionary<K, V> d, IDictionary<K, V> other) {
        foreach (var kv in other) d[kv.Key] = kv.Value;
    }

    public static void AddOrReplace<K, V>(this IDictionary<K, V> d, K key, V value) {
        d[key] = value;
    }

    /// <returns>the value for key, else fallback</returns>
    public static V getValue<K, V>(this IDictionary<K, V> d, K key, V fallback) {
        V v;
        return d.TryGetValue(key, out v) ? v : fallback;
    }

    /// <returns>the value for key, else default(V)</returns>
    public static V TryGetValue<K, V>(this IDictionary<K, V> d, K key) {
        V v;
        d.TryGetValue(key, out v);
        return v;
    }

    /// <returns>false if oldItem is not in the list</returns>
    public static bool Replace<T>(this IList<T> list, T oldItem, T newItem) {
        int i = list.IndexOf(oldItem);
        if (i < 0) return false;
        list[i] = newItem;
        return true;
    }

    public static List<T> Copy<T>(this List<T> list) {
        return new List<T>(list);
    }

    /// <summary> Removes and returns the first element. </summary>
    public static T Dequeue<T>(this List<T> list) {
        T first = list[0];
        list.RemoveAt(0);
        return first;
    }

    public static bool isInRange<T>(this IList<T> list, int index) {
        return index >= 0 && index < list.Count;
    }

    public static void removeAllNullEntries<T>(this List<T> list) {
        list.RemoveAll(x => x == null);
    }

    /// <summary> Null-safe SequenceEqual (two nulls are equal). </summary>
    public static bool SequenceEqualV2<T>(this IList<T> a, IList<T> b) {
        if (a == null || b == null) return a == null && b == null;
        return a.SequenceEqual(b);
    }

    /// <returns>true if a and b have at least one item in common</returns>
    public static bool containsAtLeastOneEqualItem<T>(this IEnumerable<T> a, IEnumerable<T> b) {
        // by Equals alone: items such as labels are equal by name without a matching hash code
        return a != null && b != null && a.Any(x => b.Contains(x));
    }

    /// <returns>a followed by b</returns>
    public static byte[] combineWith(this byte[] a, byte[] b) {
        return a.Concat(b).ToArray();
    }

    public static bool ContainsUsingToLower(this IEnumerable<string> c, string s) {
        return s != null && c.Any(x => x != null && x.ToLower() == s.ToLower());
    }

    public static bool containsUsingToLower(this IEnumerable<string> c, string s) {
        return c.ContainsUsingToLower(s);
    }
}
