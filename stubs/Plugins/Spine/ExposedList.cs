// Stand-in for Spine's ExposedList: a list whose backing array (Items) callers index directly.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Spine
{
    public class ExposedList<T> : IEnumerable<T>
    {
        public T[] Items = new T[4];
        public int Count;

        /// <summary>
        /// Internal here, unlike Spine's public Add, so code outside this assembly cannot append
        /// through it.
        /// </summary>
        internal void Add(T item)
        {
            EnsureCount(Count + 1);
            Items[Count - 1] = item;
        }

        internal void EnsureCount(int count)
        {
            if (count > Items.Length) Array.Resize(ref Items, Math.Max(count, Items.Length * 2));
            if (count > Count) Count = count;
        }

        public IEnumerator<T> GetEnumerator() { for (int i = 0; i < Count; i++) yield return Items[i]; }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
