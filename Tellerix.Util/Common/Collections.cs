/*
 * Small general collection types and extensions: a mutable pair, a hash set with bulk-add methods,
 * a read-only dictionary wrapper, a one-to-one map kept in two dictionaries, and helpers to add
 * many items to a collection and to compare arrays element by element. The types share no state
 * with each other, and the two-way map keeps its two dictionaries in step through its own Add and
 * Clear.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Tellerix.Util.Common
{
    /// <summary>
    /// Two values kept together.
    /// </summary>
    [Serializable]
    public class Pair<TFirst, TSecond>
    {
        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }

        public TFirst First { get; set; }

        public TSecond Second { get; set; }
    }

    /// <summary>
    /// A set of keys; Union adds the given keys to this set.
    /// </summary>
    [Serializable]
    public class KeySet<T> : HashSet<T>
    {
        public KeySet() { }

        public KeySet(IEqualityComparer<T> comparer) : base(comparer) { }

        public KeySet(IEnumerable<T> keys, IEqualityComparer<T> comparer) : base(keys, comparer) { }

        /// <summary>
        /// Same effect as Union: each key not yet in the set is added and duplicates are ignored,
        /// and a null sequence makes UnionWith throw ArgumentNullException.
        /// </summary>
        public void Add(IEnumerable<T> keys)
        {
            UnionWith(keys);
        }

        public void Union(IEnumerable<T> keys)
        {
            UnionWith(keys);
        }
    }

    /// <summary>
    /// A read-only view of a dictionary.
    /// </summary>
    public class ReadOnlyDictionary<TKey, TValue> : System.Collections.ObjectModel.ReadOnlyDictionary<TKey, TValue>
    {
        public ReadOnlyDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary) { }
    }

    /// <summary>
    /// A one-to-one map that can be looked up from either side.
    /// </summary>
    public class BIDirectionDictionary<TFirst, TSecond>
    {
        /// <summary>
        /// Both maps hold the same pairs in opposite directions. Only Add and Clear change them, so
        /// the Count read from byFirst also counts bySecond.
        /// </summary>
        private readonly Dictionary<TFirst, TSecond> byFirst = new Dictionary<TFirst, TSecond>();
        private readonly Dictionary<TSecond, TFirst> bySecond = new Dictionary<TSecond, TFirst>();

        public int Count
        {
            get { return byFirst.Count; }
        }

        public ICollection<TFirst> First
        {
            get { return byFirst.Keys; }
        }

        public ICollection<TSecond> Second
        {
            get { return bySecond.Keys; }
        }

        public void Add(TFirst first, TSecond second)
        {
            // Both sides are checked before either dictionary is written, so a clash on one side
            // leaves the map unchanged; for example, after Add(1, "a"), a call to Add(2, "a")
            // throws and 2 never reaches byFirst.
            if (byFirst.ContainsKey(first) || bySecond.ContainsKey(second))
                throw new ArgumentException("Duplicate key in BIDirectionDictionary");
            byFirst.Add(first, second);
            bySecond.Add(second, first);
        }

        public bool TryGetByFirst(TFirst first, out TSecond second)
        {
            return byFirst.TryGetValue(first, out second);
        }

        public bool TryGetBySecond(TSecond second, out TFirst first)
        {
            return bySecond.TryGetValue(second, out first);
        }

        public void Clear()
        {
            byFirst.Clear();
            bySecond.Clear();
        }
    }

    public static class CollectionExtensions
    {
        /// <summary>
        /// Each item goes through the collection's own Add, so that collection's rules apply per
        /// item; for example, a HashSet skips duplicates.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }
    }

    public static class IterableDataHelper
    {
        /// <summary>
        /// True when both arrays are null, or hold equal elements in the same order.
        /// </summary>
        public static bool ArrayEquals<T>(this T[] first, T[] second)
        {
            // A null array equals only another null one. For two non-null arrays the lengths are
            // compared first, then the elements in order with the type's default comparer,
            // stopping at the first difference: {1,2} and {1,3} give false at index 1.
            if (first == null || second == null)
                return first == null && second == null;
            if (first.Length != second.Length)
                return false;
            var comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < first.Length; i++)
                if (!comparer.Equals(first[i], second[i]))
                    return false;
            return true;
        }
    }
}
