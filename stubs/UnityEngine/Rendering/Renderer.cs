// Stand-in for UnityEngine.Renderer and its kinds (SpriteRenderer, MeshRenderer, LineRenderer), TextMesh and SortingLayer:
// nothing is drawn; the settings the game reads back are kept.
// LineUtility.Simplify is real (the minimap's corridors use its result).
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Renderers give themselves one default material when first asked, and copy material arrays
    /// and property blocks in and out. LineRenderer reduces or bakes its stored points using
    /// LineUtility's recursive point pass.
    /// </summary>
    public struct SortingLayer
    {
        static readonly List<string> s_Names = new List<string> { "Default" };
        public static int NameToID(string name)
        {
            int i = s_Names.IndexOf(name ?? "");
            if (i < 0) { s_Names.Add(name); i = s_Names.Count - 1; }
            return i;
        }
        internal static string IDToName(int id) { return id >= 0 && id < s_Names.Count ? s_Names[id] : ""; }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] int m_SortingOrder;
        [SerializeField] int m_SortingLayerID;
        [SerializeField] Material[] m_Materials;
        [SerializeField] ShadowCastingMode m_ShadowCastingMode = ShadowCastingMode.On;
        [SerializeField] bool m_ReceiveShadows = true;
        MaterialPropertyBlock m_Block;
        bool m_Instanced;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
        public int sortingLayerID { get { return m_SortingLayerID; } set { m_SortingLayerID = value; } }
        public string sortingLayerName { get { return SortingLayer.IDToName(m_SortingLayerID); } set { m_SortingLayerID = SortingLayer.NameToID(value); } }
        public ShadowCastingMode shadowCastingMode { get { return m_ShadowCastingMode; } set { m_ShadowCastingMode = value; } }
        public bool castShadows { get { return m_ShadowCastingMode != ShadowCastingMode.Off; } set { m_ShadowCastingMode = value ? ShadowCastingMode.On : ShadowCastingMode.Off; } }
        public bool receiveShadows { get { return m_ReceiveShadows; } set { m_ReceiveShadows = value; } }

        // A renderer starts with one default material, as Unity's do.
        Material[] Shared
        {
            get
            {
                if (m_Materials == null || m_Materials.Length == 0) m_Materials = new[] { new Material(new Shader { name = "Sprites/Default" }) { name = "Sprites-Default" } };
                return m_Materials;
            }
        }
        public Material sharedMaterial
        {
            get { return Shared.Length > 0 ? Shared[0] : null; }
            set { m_Materials = new[] { value }; m_Instanced = false; }
        }
        public Material[] sharedMaterials { get { return (Material[])Shared.Clone(); } set { m_Materials = (Material[])value.Clone(); m_Instanced = false; } }
        public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(Shared); }
        // The instance material: copies of the shared ones made on first use, as Unity does.
        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set { sharedMaterial = value; m_Instanced = true; }
        }
        void Instance()
        {
            if (m_Instanced) return;
            m_Instanced = true;
            var m = Shared;
            for (int i = 0; i < m.Length; i++)
                if (m[i] != null) m[i] = new Material(m[i]) { name = m[i].name + " (Instance)" };
        }

        public bool HasPropertyBlock() { return m_Block != null && !m_Block.m_Props.IsEmpty; }
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.Clear();
            if (m_Block != null) properties.m_Props.CopyFrom(m_Block.m_Props);
        }
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { m_Block = null; return; }
            m_Block = new MaterialPropertyBlock();
            m_Block.m_Props.CopyFrom(properties.m_Props);
        }
    }

    public static class LineUtility
    {
        public static void Simplify(List<Vector2> points, float tolerance, List<Vector2> simplifiedPoints)
        {
            var kept = Simplify(points.ConvertAll(p => (Vector3)p), tolerance);
            simplifiedPoints.Clear();
            foreach (var p in kept) simplifiedPoints.Add(p);
        }

        // Drops points closer than tolerance to the line through their kept neighbours (Ramer-Douglas-Peucker).
        internal static List<Vector3> Simplify(List<Vector3> points, float tolerance)
        {
            if (points.Count < 3) return new List<Vector3>(points);
            var keep = new bool[points.Count];
            keep[0] = keep[keep.Length - 1] = true;
            Mark(points, 0, keep.Length - 1, tolerance, keep);
            var kept = new List<Vector3>();
            for (int i = 0; i < keep.Length; i++) if (keep[i]) kept.Add(points[i]);
            return kept;
        }
        static void Mark(List<Vector3> points, int first, int last, float tolerance, bool[] keep)
        {
            if (last - first < 2) return;
            Vector3 a = points[first], ab = points[last] - a;
            float best = -1f; int at = -1;
            for (int i = first + 1; i < last; i++)
            {
                var ap = points[i] - a;
                float d = ab.sqrMagnitude < 1e-12f ? ap.magnitude : Vector3.Cross(ab, ap).magnitude / ab.magnitude;
                if (d > best) { best = d; at = i; }
            }
            if (best <= tolerance) return;
            keep[at] = true;
            Mark(points, first, at, tolerance, keep);
            Mark(points, at, last, tolerance, keep);
        }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        [SerializeField] string m_Text = "";
        public string text { get { return m_Text; } set { m_Text = value; } }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Vector2 m_Size = Vector2.one;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; if (value != null) m_Size = value.bounds.size; } }
        public Color color { get { return m_Color; } set { m_Color = value; } }
        public Vector2 size { get { return m_Size; } set { m_Size = value; } }
    }

    public class MeshRenderer : Renderer { }

    public sealed class LineRenderer : Renderer
    {
        [SerializeField] List<Vector3> m_Positions = new List<Vector3>();
        [SerializeField] Color m_StartColor = Color.white, m_EndColor = Color.white;
        [SerializeField] float m_StartWidth = 1f, m_EndWidth = 1f;
        [SerializeField] bool m_UseWorldSpace = true;

        public int positionCount
        {
            get { return m_Positions.Count; }
            set { while (m_Positions.Count > value) m_Positions.RemoveAt(m_Positions.Count - 1); while (m_Positions.Count < value) m_Positions.Add(Vector3.zero); }
        }
        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
        public Vector3 GetPosition(int index) { return m_Positions[index]; }
        public void SetPositions(Vector3[] positions) { for (int i = 0; i < positions.Length && i < m_Positions.Count; i++) m_Positions[i] = positions[i]; }
        public Color startColor { get { return m_StartColor; } set { m_StartColor = value; } }
        public Color endColor { get { return m_EndColor; } set { m_EndColor = value; } }
        public float startWidth { get { return m_StartWidth; } set { m_StartWidth = value; } }
        public float endWidth { get { return m_EndWidth; } set { m_EndWidth = value; } }
        public bool useWorldSpace { get { return m_UseWorldSpace; } set { m_UseWorldSpace = value; } }

        public void Simplify(float tolerance) { m_Positions = LineUtility.Simplify(m_Positions, tolerance); }
        // Bakes the line as a strip in the XY plane: two vertices per point, width from start to end.
        public void BakeMesh(Mesh mesh, bool useTransform = false)
        {
            // The useTransform argument is ignored and no camera is used, whereas Unity's bake
            // faces the main camera and applies the transform when asked.
            int n = m_Positions.Count;
            mesh.Clear();
            if (n < 2) return;
            var verts = new Vector3[n * 2];
            var tris = new int[(n - 1) * 6];
            for (int i = 0; i < n; i++)
            {
                var t = (m_Positions[Mathf.Min(i + 1, n - 1)] - m_Positions[Mathf.Max(i - 1, 0)]).normalized;
                var side = new Vector3(-t.y, t.x, 0f) * (Mathf.Lerp(m_StartWidth, m_EndWidth, i / (float)(n - 1)) * 0.5f);
                verts[i * 2] = m_Positions[i] + side;
                verts[i * 2 + 1] = m_Positions[i] - side;
            }
            for (int i = 0; i < n - 1; i++)
            {
                int v = i * 2, k = i * 6;
                tris[k] = v; tris[k + 1] = v + 2; tris[k + 2] = v + 1;
                tris[k + 3] = v + 1; tris[k + 4] = v + 2; tris[k + 5] = v + 3;
            }
            mesh.vertices = verts;
            mesh.triangles = tris;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}
