/*
 * Lazily creates one instance of T. Components get a new GameObject that is kept across scene
 * loads; other types are built through a non-public constructor and then get
 * InitDataAfterInstance.
 */
using System;
using UnityEngine;

namespace Mivador
{
    /// <summary>
    /// 单例: 子类的构造函数是私有的, 由反射创建; 组件类型放在一个常驻的GameObject上
    /// </summary>
    public class Singleton<T> where T : class
    {
        private static T _shared;

        public static T shared
        {
            get
            {
                // A destroyed Unity object is not a C# null but compares equal to null, so a
                // destroyed component is recreated on the next access.
                if (_shared == null || (_shared is UnityEngine.Object obj && obj == null))
                {
                    _shared = Create();
                }
                return _shared;
            }
        }

        private static T Create()
        {
            if (typeof(Component).IsAssignableFrom(typeof(T)))
            {
                var go = new GameObject(typeof(T).Name);
                UnityEngine.Object.DontDestroyOnLoad(go);
                // The component path returns without calling InitDataAfterInstance.
                return go.AddComponent(typeof(T)) as T;
            }
            // Passing true lets Activator use a private parameterless constructor.
            var instance = (T)Activator.CreateInstance(typeof(T), true);
            (instance as Singleton<T>)?.InitDataAfterInstance();
            return instance;
        }

        protected virtual void InitDataAfterInstance()
        {
        }
    }
}
