/*
 * Wraps a private Dictionary, forwards every read to it and raises one argument-free
 * ElementChanged after each write that succeeds. The indexer setter, Add, both Remove overloads
 * and Clear notify; lookups, enumeration and the key and value views do not. The event carries no
 * key or value, so listeners must read the dictionary again.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Common.Core.Tools
{
    /// <summary>
    /// A dictionary that raises ElementChanged after any of its entries is set, added or removed.
    /// Newtonsoft reads and writes it as a plain JSON object, like any IDictionary.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _dictionary;

        public ObservableDictionary()
        {
            _dictionary = new Dictionary<TKey, TValue>();
        }

        public ObservableDictionary(IDictionary<TKey, TValue> dictionary)
        {
            // Copies the given entries, so later changes to the source dictionary are not seen
            // here.
            _dictionary = new Dictionary<TKey, TValue>(dictionary);
        }

        /// <summary>
        /// Raised after a value is set, added or removed, and after Clear.
        /// </summary>
        public event EventHandler ElementChanged;

        public TValue this[TKey key]
        {
            get { return _dictionary[key]; }
            set
            {
                // Notifies even when the key is new or the stored value is unchanged.
                _dictionary[key] = value;
                onElementChanged();
            }
        }

        /// <summary>
        /// Live views of the inner dictionary; reading them raises nothing.
        /// </summary>
        public ICollection<TKey> Keys => _dictionary.Keys;

        public ICollection<TValue> Values => _dictionary.Values;

        public int Count => _dictionary.Count;

        bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly => false;

        public void Add(TKey key, TValue value)
        {
            // A duplicate key throws before the event is raised, so listeners only hear about adds
            // that completed.
            _dictionary.Add(key, value);
            onElementChanged();
        }

        public bool Remove(TKey key)
        {
            // A missing key returns false and raises no event.
            if (!_dictionary.Remove(key))
            {
                return false;
            }
            onElementChanged();
            return true;
        }

        public void Clear()
        {
            _dictionary.Clear();
            // Notifies even when the dictionary was already empty.
            onElementChanged();
        }

        public bool ContainsKey(TKey key) => _dictionary.ContainsKey(key);

        public bool TryGetValue(TKey key, out TValue value) => _dictionary.TryGetValue(key, out value);

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _dictionary.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Goes through the public Add, so a pair added through the collection interface notifies
        /// too.
        /// </summary>
        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item) =>
            ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).Contains(item);

        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) =>
            ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).CopyTo(array, arrayIndex);

        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removes the entry only when both key and value match; a miss returns false and
            // raises no event.
            if (!((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).Remove(item))
            {
                return false;
            }
            onElementChanged();
            return true;
        }

        private void onElementChanged()
        {
            ElementChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
