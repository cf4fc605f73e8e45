/*
 * A linked list of key/value pairs kept in insertion order, with dictionary-like lookup by key
 * done as a linear scan using the key's Equals.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SymeRex.Model
{
    class OrderPreservingDictionary<TKey, TValue> : LinkedList<KeyValuePair<TKey, TValue>>
    {
        /// <summary>
        /// Any existing pair for the key is removed first, so re-adding moves it to the end: adding
        /// a, b, then a again gives the order b, a.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            if (HasKey(key))
            {
                Remove(Get(key));
            }
            AddLast(new KeyValuePair<TKey, TValue>(key, value));
        }

        public bool HasKey(TKey key)
        {
            var keyValuePair = Get(key);
            return !keyValuePair.Equals(default(KeyValuePair<TKey, TValue>));
        }

        private KeyValuePair<TKey, TValue> Get(TKey key)
        {
            return this.SingleOrDefault<KeyValuePair<TKey, TValue>>(pair => pair.Key.Equals(key));
        }

        public void AddFirst(TKey key, TValue value)
        {
            if (HasKey(key))
            {
                Remove(Get(key));
            }
            AddFirst(new KeyValuePair<TKey, TValue>(key, value));
        }

        public void RemoveItem(TKey key)
        {
            this.Remove( Get(key) );
        }

        public TValue this[TKey sortMemberPath]
        {
            get
            {
                // A missing key yields default(TValue), because Get then returns the default pair.
                return this.Get(sortMemberPath).Value;
            }
        }
    }
}
