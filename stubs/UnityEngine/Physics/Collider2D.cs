// Stand-in for Unity's 2D colliders: world-space shapes from the transform that the physics step and queries use.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Colliders enter and leave the 2D world as their engine enable, disable and destroy hooks
    /// call Physics2D. Each subclass rebuilds its world-space Shape2D from the transform on every
    /// call, and the step, the queries and bounds all read that shape.
    /// </summary>
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                if (m_GameObject == null) return null;
                for (var t = m_GameObject.transform; t != null; t = t.m_Parent)
                    foreach (var c in t.gameObject.m_Components)
                        if (c is Rigidbody2D rb && !rb.m_Destroyed) return rb;
                return null;
            }
        }

        public Bounds bounds
        {
            get
            {
                if (!Physics2D.IsLive(this)) return new Bounds(transform != null ? transform.position : Vector3.zero, Vector3.zero);
                WorldShape().GetAabb(out var min, out var max);
                var b = new Bounds();
                b.SetMinMax(new Vector3(min.x, min.y, transform.position.z), new Vector3(max.x, max.y, transform.position.z));
                return b;
            }
        }

        internal virtual Shape2D WorldShape() { return Shape2D.Point(transform.position); }

        internal float ScaledRadius(float r)
        {
            var s = transform.lossyScale;
            return r * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
        }

        internal Shape2D LocalBoxToWorld(Vector2 center, Vector2 size)
        {
            var h = size * 0.5f;
            var t = transform;
            return Shape2D.Polygon(new Vector2[]
            {
                t.TransformPoint(center + new Vector2(-h.x, -h.y)), t.TransformPoint(center + new Vector2(h.x, -h.y)),
                t.TransformPoint(center + new Vector2(h.x, h.y)), t.TransformPoint(center + new Vector2(-h.x, h.y)),
            });
        }

        public bool OverlapPoint(Vector2 point) { return Physics2D.IsLive(this) && WorldShape().OverlapPoint(point); }

        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results) { return Physics2D.OverlapCollider(this, contactFilter, results); }

        public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = Mathf.Infinity)
        {
            var hits = Physics2D.CastShape(WorldShape(), direction, distance, c => contactFilter.Accepts(c) && !SameBody(c));
            return Physics2D.CopyHits(hits, results);
        }

        internal bool SameBody(Collider2D other)
        {
            if (other == this) return true;
            var rb = attachedRigidbody;
            return rb != null && other.attachedRigidbody == rb;
        }

        internal override void OnEngineEnable() { Physics2D.Register(this); }
        internal override void OnEngineDisable() { Physics2D.Unregister(this); }
        internal override void OnEngineDestroy() { Physics2D.Unregister(this); base.OnEngineDestroy(); }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Shape2D WorldShape() { return LocalBoxToWorld(offset, size); }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override Shape2D WorldShape() { return Shape2D.Circle(transform.TransformPoint(offset), ScaledRadius(radius)); }
    }

    public class PolygonCollider2D : Collider2D
    {
        [SerializeField] List<Vector2[]> m_Paths = new List<Vector2[]>
        {
            new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) },
        };

        public int pathCount
        {
            get { return m_Paths.Count; }
            set
            {
                while (m_Paths.Count > value) m_Paths.RemoveAt(m_Paths.Count - 1);
                while (m_Paths.Count < value) m_Paths.Add(new Vector2[0]);
            }
        }
        public Vector2[] GetPath(int index) { return (Vector2[])m_Paths[index].Clone(); }
        public void SetPath(int index, Vector2[] points)
        {
            if (index >= m_Paths.Count) pathCount = index + 1;
            m_Paths[index] = points == null ? new Vector2[0] : (Vector2[])points.Clone();
        }

        // A polygon answers by the bounds of its points.
        internal override Shape2D WorldShape()
        {
            bool any = false; Vector2 min = Vector2.zero, max = Vector2.zero;
            foreach (var path in m_Paths)
                foreach (var p in path)
                {
                    if (!any) { min = max = p; any = true; }
                    min = Vector2.Min(min, p); max = Vector2.Max(max, p);
                }
            if (!any) return Shape2D.Point(transform.TransformPoint(offset));
            // Unity collides with the path outline itself. Here the local box around all points is
            // used instead, so a triangle or concave path acts as its full rectangle, turned with
            // the transform.
            return LocalBoxToWorld(offset + (min + max) * 0.5f, max - min);
        }
    }
}
