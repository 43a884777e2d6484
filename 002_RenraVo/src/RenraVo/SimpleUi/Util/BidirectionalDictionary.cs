/*
 * Two dictionaries kept in step, so a value can be found by its key (Forward) and a key by its
 * value (Reverse). getForwardElementAt walks the entries in insertion order.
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

        public Dictionary<TKey, TValue> Forward {
            get { return forward; }
        }

        public Dictionary<TValue, TKey> Reverse {
            get { return reverse; }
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
