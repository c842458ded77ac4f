/*
 * Draws a dotted aiming line from this object's origin toward target, rebuilding a dynamic mesh of
 * quads ten times a second while enabled. Each dot is a quad sized from the dot sprite's bounds
 * and scaled up with distance. The full texture is mapped onto every quad.
 */
using NorviLor;
using System.Collections.Generic;
using UnityEngine;


namespace SeldaVan
{
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class LauncherGuideLine : MonoBehaviour
    {
        [SerializeField]
        private Sprite dot;
        [SerializeField]
        private Transform target;
        [SerializeField]
        private float interval;

        private Mesh mesh;
        private List<Vector3> vertices;
        private List<Vector2> uv;
        private List<int> triangles;

        /// <summary>
        /// Distance at which dots reach full size; nearer dots shrink in proportion, down to 30%.
        /// </summary>
        public const float MaxDistance = 1.5f;

        private void Awake()
        {
            mesh = new Mesh();
            mesh.MarkDynamic();

            uv = new List<Vector2>();
            vertices = new List<Vector3>();
            triangles = new List<int>();

            GetComponent<MeshFilter>().mesh = mesh;
            GetComponent<Renderer>().sortingLayerName = "AboveUnit";
        }

        private void OnEnable()
        {
            InvokeRepeating(nameof(UpdateLine), 0.1f, 0.1f);
        }

        private void OnDisable()
        {
            CancelInvoke(nameof(UpdateLine));
        }

        private void UpdateLine()
        {
            // The line's end is target's localPosition, used directly as a point in this mesh's
            // local space.
            Vector2 offset = target.localPosition;
            float length = offset.magnitude;
            Vector2 normalize = offset.normalized;

            uv.Clear();
            vertices.Clear();
            triangles.Clear();

            // Dots sit at each multiple of interval, skipping the origin and the last multiple.
            // Example: length 1.0 and interval 0.25 give count 4 and dots at 0.25, 0.5 and 0.75,
            // scaled 0.3 (clamped up from 0.17), 0.33 and 0.5.
            int count = Mathf.FloorToInt(length / interval);
            for (int i = 1; i < count; ++i)
            {
                float distance = i * interval;
                Vector2 delta = distance * normalize;
                float scale = Mathf.Clamp(distance / MaxDistance, 0.3f, 1f);
                Vector2 extents = dot.bounds.extents * scale;

                // Quads with no size are skipped, so no degenerate triangles are added.
                if (extents == Vector2.zero || extents.x < Mathf.Epsilon || extents.y < Mathf.Epsilon)
                {
                    continue;
                }

                // triangle 1
                //    1----2
                //    |  / |
                //    | /  |
                //    0----3
                int start = vertices.Count;
                // UVs run from 0 to 1 over each quad, in the same corner order as the vertices.
                uv.AddRange(new[] { 
                    Vector2.zero, Vector2.up, Vector2.one, Vector2.right});
                vertices.AddRange(new[] { 
                    new Vector3(delta.x - extents.x, delta.y - extents.y),
                    new Vector3(delta.x - extents.x, delta.y + extents.y),
                    new Vector3(delta.x + extents.x, delta.y + extents.y), 
                    new Vector3(delta.x + extents.x, delta.y - extents.y) });
                triangles.AddRange(new[] { 
                    start, start + 1, start + 2,
                    start, start + 2, start + 3 
                });
            }

            // Clearing first drops the old triangles, so a shorter vertex list cannot leave
            // indices out of range, and an empty list leaves the mesh empty. UploadMeshData(false)
            // keeps the data readable for the next rebuild.
            mesh.Clear();
            if (vertices.Count > 0)
            {
                mesh.SetVertices(vertices);
                mesh.SetUVs(0, uv);
                mesh.SetTriangles(triangles, 0);
            }
            mesh.UploadMeshData(false);
        }
    }
}
