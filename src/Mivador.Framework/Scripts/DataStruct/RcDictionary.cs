/*
 * Keeps each value paired with a reference count in two parallel dictionaries.
 * IncreaseReferenceCount adds a reference, or creates the value on first use.
 * DecreaseReferenceCount removes the entry when the last reference goes and passes it to release.
 */
using System;
using System.Collections.Generic;

namespace Mivador
{
    /// <summary>
    /// 带引用计数的字典: 赋值时计数为1, 计数减到0时移除并调用 release
    /// create 不为空时, 对不存在的键增加引用会先创建值
    /// </summary>
    public class RcDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> values = new Dictionary<TKey, TValue>();
        private readonly Dictionary<TKey, int> counts = new Dictionary<TKey, int>();
        private readonly Func<TKey, TValue> create;
        private readonly Action<TKey, TValue> release;

        public RcDictionary(Func<TKey, TValue> create, Action<TKey, TValue> release)
        {
            this.create = create;
            this.release = release;
        }

        public TValue this[TKey key]
        {
            get { return values[key]; }
            set
            {
                // Assigning resets the count to 1 even if the key already held references, and no
                // release runs for the replaced value.
                values[key] = value;
                counts[key] = 1;
            }
        }

        public bool ContainsKey(TKey key)
        {
            return values.ContainsKey(key);
        }

        public void IncreaseReferenceCount(TKey key)
        {
            if (counts.TryGetValue(key, out var count))
            {
                counts[key] = count + 1;
            }
            else if (create != null)
            {
                // A created value goes through the indexer, so it starts with a count of 1.
                this[key] = create(key);
            }
            else
            {
                throw new KeyNotFoundException(string.Format("RcDictionary: no value for key {0}", key));
            }
        }

        public void DecreaseReferenceCount(TKey key)
        {
            if (!counts.TryGetValue(key, out var count))
            {
                // Unknown keys are ignored rather than throwing.
                return;
            }
            // Example: a count of 3 becomes 2 and the value stays; only a count of 1 reaches the
            // removal below.
            if (count > 1)
            {
                counts[key] = count - 1;
                return;
            }

            var value = values[key];
            values.Remove(key);
            counts.Remove(key);
            // Release runs after the key is removed, so the callback sees the dictionary without
            // it.
            release?.Invoke(key, value);
        }
    }
}
