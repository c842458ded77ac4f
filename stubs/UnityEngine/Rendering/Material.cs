// Stand-in for UnityEngine.Shader, Material and MaterialPropertyBlock: shaders are named placeholders;
// materials and property blocks keep the values set on them, by name or by Shader.PropertyToID id.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Property ids come from one table shared by materials, property blocks and globals, so a name
    /// gives the same id in each. Values sit in MaterialProperties and read back only as the type
    /// they were stored with, or else the fallback.
    /// </summary>
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        internal static readonly MaterialProperties s_Globals = new MaterialProperties();

        public static int PropertyToID(string name)
        {
            if (!s_Ids.TryGetValue(name, out var id)) s_Ids[name] = id = s_Ids.Count + 1;
            return id;
        }
        /// <summary>
        /// Always returns a new shader with the given name, where Unity returns null for a shader
        /// it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
        public static void SetGlobalTexture(string name, Texture value) { s_Globals.Set(PropertyToID(name), value); }
        /// <summary>
        /// Does nothing here, where Unity loads every shader variant up front.
        /// </summary>
        public static void WarmupAllShaders() { }
    }

    // The values of a material or property block, keyed by property id.
    internal sealed class MaterialProperties
    {
        readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();
        public void Set(int id, object value) { m_Values[id] = value; }
        public T Get<T>(int id, T fallback) { return m_Values.TryGetValue(id, out var v) && v is T t ? t : fallback; }
        public bool IsEmpty { get { return m_Values.Count == 0; } }
        public void Clear() { m_Values.Clear(); }
        public void CopyFrom(MaterialProperties other) { m_Values.Clear(); foreach (var kv in other.m_Values) m_Values[kv.Key] = kv.Value; }
    }

    public class Material : Object
    {
        internal readonly MaterialProperties m_Props = new MaterialProperties();
        static readonly int s_MainTex = Shader.PropertyToID("_MainTex");

        Material() { shader = new Shader { name = "Sprites/Default" }; }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source) { CopyPropertiesFromMaterial(source); shader = source.shader; name = source.name; }

        public Shader shader { get; set; }
        public Texture mainTexture { get { return GetTexture(s_MainTex); } set { SetTexture(s_MainTex, value); } }

        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_Props.Set(nameID, value); }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return m_Props.Get(nameID, 0f); }
        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_Props.Set(nameID, value); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return m_Props.Get(nameID, default(Color)); }
        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_Props.Set(nameID, (Color)value); }
        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_Props.Set(nameID, value); }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return m_Props.Get<Texture>(nameID, null); }
        public void CopyPropertiesFromMaterial(Material mat) { m_Props.CopyFrom(mat.m_Props); }
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly MaterialProperties m_Props = new MaterialProperties();

        public void Clear() { m_Props.Clear(); }
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_Props.Set(nameID, value); }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return m_Props.Get(nameID, 0f); }
        public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_Props.Set(nameID, value); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return m_Props.Get(nameID, default(Color)); }
        public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_Props.Set(nameID, (Color)value); }
        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_Props.Set(nameID, value); }
    }
}
