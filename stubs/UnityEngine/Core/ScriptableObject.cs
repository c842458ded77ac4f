// Stand-in for UnityEngine.ScriptableObject: data assets created in code; Awake and OnEnable run on creation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> s_All = new List<ScriptableObject>();

        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(string className)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var t in a.GetTypes())
                    if (t.Name == className && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
            return null;
        }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Serializer.CreateInstance(type);
            Serializer.FillDefaults(so);
            so.RunCreateMessages();
            return so;
        }
        internal void RunCreateMessages()
        {
            s_All.Add(this);
            Engine.Call(this, "Awake", null);
            Engine.Call(this, "OnEnable", null);
        }
        public void SetDirty() { }
    }
}
