// Stands in for Unity's serializer where the game relies on it: new components get the empty
// instances Unity would give their serialized fields, and Instantiate copies serialized fields,
// re-pointing references to objects inside the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serializer
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static object CreateInstance(Type t)
        {
            var ctor = t.GetConstructor(Fields, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        static IEnumerable<FieldInfo> SerializedFields(Type t)
        {
            for (; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields | BindingFlags.DeclaredOnly))
                {
                    if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized || f.IsLiteral) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true)) yield return f;
                }
        }

        static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition
                && (t.IsSerializable || t.IsDefined(typeof(SerializableAttribute), false)) && !typeof(Delegate).IsAssignableFrom(t)
                && t.GetConstructor(Fields, null, Type.EmptyTypes, null) != null;
        }

        /// <summary>Fills null serialized fields with what Unity's deserializer gives a new component.</summary>
        internal static void FillDefaults(object o, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in SerializedFields(o.GetType()))
            {
                if (f.GetValue(o) != null) continue;
                var ft = f.FieldType;
                object v = null;
                if (ft == typeof(string)) v = "";
                else if (ft.IsArray && ft.GetArrayRank() == 1) v = Array.CreateInstance(ft.GetElementType(), 0);
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
                else if (IsSerializableClass(ft)) { v = CreateInstance(ft); FillDefaults(v, depth + 1); }
                if (v != null) f.SetValue(o, v);
            }
        }

        /// <summary>Copies serialized fields from src to dst; Unity objects found in map are re-pointed.</summary>
        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in SerializedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out var m) ? m : uo;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || depth > 7) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) nl.Add(CopyValue(e, map, depth + 1));
                return nl;
            }
            if (t.IsValueType && !t.IsPrimitive)
            {
                object boxed = v;
                foreach (var f in SerializedFields(t)) f.SetValue(boxed, CopyValue(f.GetValue(v), map, depth + 1));
                return boxed;
            }
            if (IsSerializableClass(t) || typeof(Events.UnityEventBase).IsAssignableFrom(t))
            {
                var n = CreateInstance(t);
                // Every instance field is copied here, including private ones that are not marked
                // for serialization; only static, constant and delegate-typed fields are skipped.
                // Unity's Instantiate copies only serialized fields, so in Unity such fields keep
                // whatever the clone's own construction gave them.
                foreach (var f in AllFields(t)) f.SetValue(n, CopyValue(f.GetValue(v), map, depth + 1));
                return n;
            }
            // Other values are passed through as the same reference, so the clone shares the
            // object with its source. This covers a class without [Serializable] and a dictionary.
            // Unity does not serialize such fields, so Instantiate does not carry them over.
            return v;
        }

        static IEnumerable<FieldInfo> AllFields(Type t)
        {
            for (; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields | BindingFlags.DeclaredOnly))
                    if (!f.IsStatic && !f.IsLiteral && !typeof(Delegate).IsAssignableFrom(f.FieldType)) yield return f;
        }
    }
}
