/*
 * Two dictionaries kept in step, so a value can be found by its key (Forward) and a key by its
 * value (Reverse), default (null) when missing. getForwardElementAt walks the entries in insertion order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RenraVo.SimpleUi.Util
{
    public class BidirectionalDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly Dictionary<TKey, TValue> forward = new Dictionary<TKey, TValue>();
        private readonly Dictionary<TValue, TKey> reverse = new Dictionary<TValue, TKey>();
        private readonly List<TKey> insertionOrder = new List<TKey>();

        public BidirectionalDictionary() { }

        /// <summary> Looks up by key; a key not in it gives the default value (null), as callers test for. </summary>
        public Indexer<TKey, TValue> Forward {
            get { return new Indexer<TKey, TValue>(forward); }
        }

        public Indexer<TValue, TKey> Reverse {
            get { return new Indexer<TValue, TKey>(reverse); }
        }

        public class Indexer<T1, T2>
        {
            private readonly Dictionary<T1, T2> dictionary;
            public Indexer(Dictionary<T1, T2> dictionary) { this.dictionary = dictionary; }
            public T2 this[T1 index] {
                get { T2 v; return index != null && dictionary.TryGetValue(index, out v) ? v : default(T2); }
            }
        }

        public void AddOrReplaceForward(TKey key, TValue value)
        {
            TValue oldValue;
            if (forward.TryGetValue(key, out oldValue)) {
                reverse.Remove(oldValue);
            } else {
                insertionOrder.Add(key);
            }
            TKey oldKey;
            if (reverse.TryGetValue(value, out oldKey) && !Equals(oldKey, key)) {
                forward.Remove(oldKey);
                insertionOrder.Remove(oldKey);
            }
            forward[key] = value;
            reverse[value] = key;
        }

        public void RemoveForwardElement(KeyValuePair<TKey, TValue> element)
        {
            TValue value;
            if (forward.TryGetValue(element.Key, out value)) {
                forward.Remove(element.Key);
                reverse.Remove(value);
                insertionOrder.Remove(element.Key);
            }
        }

        public KeyValuePair<TKey, TValue> getForwardElementAt(int index)
        {
            var key = insertionOrder[index];
            return new KeyValuePair<TKey, TValue>(key, forward[key]);
        }

        public int Count()
        {
            return forward.Count;
        }

        public void Clear()
        {
            forward.Clear();
            reverse.Clear();
            insertionOrder.Clear();
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return insertionOrder.Select(k => new KeyValuePair<TKey, TValue>(k, forward[k])).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
