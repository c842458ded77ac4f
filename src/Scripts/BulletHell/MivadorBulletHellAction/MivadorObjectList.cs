/*
 * Stack-based pool that drops entries whose Unity object has been destroyed, and falls back to a
 * factory delegate when nothing reusable is left.
 */
using System;
using System.Collections.Generic;

namespace Mivador
{
    /// <summary>
    /// 对象池列表: 出栈时优先复用回收的对象, 没有时由CreateNewObjectDelegate创建
    /// </summary>
    public class MivadorObjectList<T> where T : class
    {
        private readonly Stack<T> _objects = new Stack<T>();

        public Func<T> CreateNewObjectDelegate;

        /// <summary>
        /// 出栈
        /// </summary>
        public T PopObject()
        {
            // Destroyed entries are discarded while popping, until a live one is found.
            while (_objects.Count > 0)
            {
                T theObject = _objects.Pop();
                if (!IsDestroyed(theObject))
                {
                    return theObject;
                }
            }
            // Returns null when the pool is empty and no factory is set.
            return CreateNewObjectDelegate != null ? CreateNewObjectDelegate() : null;
        }

        /// <summary>
        /// 入栈(回收)
        /// </summary>
        public void PushObject(T value)
        {
            // Destroyed objects and objects already in the pool are ignored, so pushing twice
            // cannot hand the same object out twice; the Contains check is a linear scan of the
            // stack.
            if (IsDestroyed(value) || _objects.Contains(value))
            {
                return;
            }
            _objects.Push(value);
        }

        public void Clear()
        {
            _objects.Clear();
        }

        private static bool IsDestroyed(T value)
        {
            // Destroyed Unity objects compare equal to null, which a plain reference check would
            // miss.
            if (value is UnityEngine.Object theObject)
            {
                return theObject == null;
            }
            return value == null;
        }
    }
}
