// Stand-in for UnityEngine.Mesh, MeshFilter and CombineInstance: mesh data is kept in memory as set,
// and CombineMeshes really merges.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Meshes copy arrays in and out through their properties. CombineMeshes rebuilds the vertex,
    /// index, color and four UV arrays from each instance, padding a short source with white or
    /// zero per vertex.
    /// </summary>
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        int[] m_Triangles = new int[0];
        Color[] m_Colors = new Color[0];
        readonly Vector2[][] m_UVs = { new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0] };

        public Mesh() { }

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = (Vector3[])value.Clone(); } }
        public int[] triangles { get { return (int[])m_Triangles.Clone(); } set { m_Triangles = (int[])value.Clone(); } }
        public Vector2[] uv { get { return (Vector2[])m_UVs[0].Clone(); } set { m_UVs[0] = (Vector2[])value.Clone(); } }
        public Vector2[] uv2 { get { return (Vector2[])m_UVs[1].Clone(); } set { m_UVs[1] = (Vector2[])value.Clone(); } }

        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
        /// <summary>
        /// The submesh index is ignored and the list replaces every triangle, whereas Unity sets
        /// only that submesh.
        /// </summary>
        public void SetTriangles(List<int> inTriangles, int submesh) { triangles = inTriangles.ToArray(); }
        public void SetUVs(int channel, List<Vector2> inUVs) { m_UVs[channel] = inUVs.ToArray(); }
        public void SetColors(List<Color> inColors) { m_Colors = inColors.ToArray(); }
        public void Clear()
        {
            m_Vertices = new Vector3[0]; m_Triangles = new int[0]; m_Colors = new Color[0];
            for (int i = 0; i < m_UVs.Length; i++) m_UVs[i] = new Vector2[0];
        }
        public void MarkDynamic() { }
        /// <summary>
        /// Does nothing here; in Unity, passing true frees the CPU copy so the mesh can no longer
        /// be read, but this stub keeps it readable.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }

        // Merges the meshes into this one, each moved by its matrix (all into one sub-mesh).
        public void CombineMeshes(CombineInstance[] combine)
        {
            var verts = new List<Vector3>(); var tris = new List<int>(); var colors = new List<Color>();
            var uvs = new List<Vector2>[m_UVs.Length];
            bool anyColors = false; var anyUV = new bool[m_UVs.Length];
            for (int i = 0; i < uvs.Length; i++) uvs[i] = new List<Vector2>();
            foreach (var ci in combine)
            {
                if (ci.mesh == null) continue;
                var m = ci.mesh;
                int start = verts.Count;
                foreach (var v in m.m_Vertices) verts.Add(ci.transform.MultiplyPoint3x4(v));
                foreach (var t in m.m_Triangles) tris.Add(start + t);
                anyColors |= m.m_Colors.Length > 0;
                for (int i = 0; i < m.m_Vertices.Length; i++) colors.Add(i < m.m_Colors.Length ? m.m_Colors[i] : Color.white);
                for (int c = 0; c < uvs.Length; c++)
                    for (int i = 0; i < m.m_Vertices.Length; i++) uvs[c].Add(i < m.m_UVs[c].Length ? m.m_UVs[c][i] : Vector2.zero);
                for (int c = 0; c < uvs.Length; c++) anyUV[c] |= m.m_UVs[c].Length > 0;
            }
            Clear();
            m_Vertices = verts.ToArray(); m_Triangles = tris.ToArray();
            if (anyColors) m_Colors = colors.ToArray();
            for (int c = 0; c < uvs.Length; c++) if (anyUV[c]) m_UVs[c] = uvs[c].ToArray();
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        bool m_Instanced;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_Instanced = false; } }
        // The instance mesh: a copy of the shared one made on first use, as Unity does.
        public Mesh mesh
        {
            get
            {
                if (m_Instanced && m_Mesh != null) return m_Mesh;
                var copy = new Mesh { name = m_Mesh != null ? m_Mesh.name + " Instance" : "" };
                if (m_Mesh != null) copy.CombineMeshes(new[] { new CombineInstance { mesh = m_Mesh, transform = Matrix4x4.identity } });
                m_Mesh = copy; m_Instanced = true;
                return copy;
            }
            set { m_Mesh = value; m_Instanced = true; }
        }
    }
}
