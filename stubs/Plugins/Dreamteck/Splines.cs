// Stand-in for Dreamteck Splines: a SplineComputer keeps its control points (in world or local space);
// the SplineRenderer that draws it is plain.
using UnityEngine;

namespace Dreamteck.Splines
{
    public class Spline
    {
        public enum Type { Hermite = 0, BSpline = 1, Bezier = 2, Linear = 3 }
    }

    public struct SplinePoint
    {
        public Vector3 position;
        public SplinePoint(Vector3 p) { position = p; }
    }

    public class SplineComputer : MonoBehaviour
    {
        public enum Space { World = 0, Local = 1 }

        SplinePoint[] m_Points = new SplinePoint[0];
        public Spline.Type type = Spline.Type.Hermite;
        public Space space = Space.World;

        public void SetPoints(SplinePoint[] points, Space mode = Space.World)
        {
            m_Points = new SplinePoint[points.Length];
            for (int i = 0; i < points.Length; i++) m_Points[i] = new SplinePoint(ToStored(points[i].position, mode));
        }

        public void SetPointPosition(int index, Vector3 pos, Space mode = Space.World)
        {
            if (index >= m_Points.Length) System.Array.Resize(ref m_Points, index + 1);
            m_Points[index].position = ToStored(pos, mode);
        }

        /// <summary>
        /// Both bodies are empty here; in Dreamteck, RebuildImmediate recalculates the spline's
        /// samples at once and updates the components that use it.
        /// </summary>
        public void ResampleTransform() { }
        public void RebuildImmediate() { }

        Vector3 ToStored(Vector3 p, Space mode)
        {
            if (mode == space) return p;
            return mode == Space.World ? transform.InverseTransformPoint(p) : transform.TransformPoint(p);
        }
    }

    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class SplineRenderer : MonoBehaviour
    {
        public float size = 1f;
        public void RenderWithCamera(Camera cam) { }
    }
}
