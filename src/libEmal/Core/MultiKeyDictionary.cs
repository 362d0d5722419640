/*
 * Stores values under primary keys in one dictionary and links each optional sub key to its
 * primary in both directions. Every read, write and remove first turns its key into a primary
 * through Primary, so either key reaches the same entry.
 */
using System.Collections.Generic;

namespace libEmal
{
    /// <summary>
    /// A dictionary whose entries have a primary key and an optional sub key; reading, writing and
    /// removing work through either.
    /// </summary>
    public class MultiKeyDictionary<K, V>
    {
        readonly Dictionary<K, V> values = new Dictionary<K, V>();
        /// <summary>
        /// Maps sub key to primary key, for lookups.
        /// </summary>
        readonly Dictionary<K, K> primaryOf = new Dictionary<K, K>();
        /// <summary>
        /// Maps primary key to sub key, so Remove can also drop the sub key.
        /// </summary>
        readonly Dictionary<K, K> subOf = new Dictionary<K, K>();

        K Primary(K key)
        {
            K primary;
            // After Add("a", "b", v), Primary("b") is "a", while "a" and any unknown key come back
            // unchanged.
            return primaryOf.TryGetValue(key, out primary) ? primary : key;
        }

        public void Add(K primaryKey, K subKey, V value)
        {
            // A duplicate primary key throws before anything is stored.
            values.Add(primaryKey, value);
            if (subKey != null) {
                primaryOf.Add(subKey, primaryKey);
                subOf.Add(primaryKey, subKey);
            }
        }

        /// <summary>
        /// Setting an unknown key adds an entry with no sub key.
        /// </summary>
        public V this[K key]
        {
            get { return values[Primary(key)]; }
            set { values[Primary(key)] = value; }
        }

        public bool TryGetValue(K key, out V value)
        {
            return values.TryGetValue(Primary(key), out value);
        }

        public bool ContainsKey(K key)
        {
            return values.ContainsKey(Primary(key));
        }

        public void Remove(K key)
        {
            // Either key removes the entry along with both of its key mappings.
            K primary = Primary(key), sub;
            values.Remove(primary);
            if (subOf.TryGetValue(primary, out sub)) {
                subOf.Remove(primary);
                primaryOf.Remove(sub);
            }
        }

        public void Clear()
        {
            values.Clear();
            primaryOf.Clear();
            subOf.Clear();
        }

        public IEnumerable<K> Keys { get { return values.Keys; } }

        /// <summary>
        /// Only the sub keys; primary keys are listed by Keys.
        /// </summary>
        public IEnumerable<K> AlternativeKeys { get { return primaryOf.Keys; } }

        public IEnumerable<V> Values { get { return values.Values; } }
    }
}
