// The 2D physics stand-in's geometry: a convex core (point, segment or polygon) grown by a radius, with
// separation (distance and normal) and exact casts of one shape along a direction against another.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal struct Separation2D
    {
        public float distance;  // negative when the shapes overlap
        public Vector2 normal;  // from B towards A
    }

    internal sealed class Shape2D
    {
        public readonly Vector2[] V; // convex core; counter-clockwise when it has 3 or more points
        public readonly float R;

        public Shape2D(Vector2[] v, float r) { V = v; R = r; }
        public static Shape2D Circle(Vector2 c, float r) { return new Shape2D(new[] { c }, Mathf.Abs(r)); }
        public static Shape2D Point(Vector2 p) { return new Shape2D(new[] { p }, 0f); }
        public static Shape2D Polygon(IEnumerable<Vector2> points, float r = 0f) { return new Shape2D(Hull(points), r); }

        public Vector2 Center
        {
            get { var s = Vector2.zero; foreach (var p in V) s += p; return s / V.Length; }
        }

        public void GetAabb(out Vector2 min, out Vector2 max)
        {
            min = V[0]; max = V[0];
            foreach (var p in V) { min = Vector2.Min(min, p); max = Vector2.Max(max, p); }
            min -= new Vector2(R, R); max += new Vector2(R, R);
        }

        public bool AabbOverlaps(Shape2D o, float margin)
        {
            GetAabb(out var a0, out var a1); o.GetAabb(out var b0, out var b1);
            return a0.x <= b1.x + margin && b0.x <= a1.x + margin && a0.y <= b1.y + margin && b0.y <= a1.y + margin;
        }

        int EdgeCount { get { return V.Length < 3 ? 1 : V.Length; } }
        void Edge(int i, out Vector2 a, out Vector2 b)
        {
            if (V.Length == 1) { a = b = V[0]; return; }
            a = V[i]; b = V[(i + 1) % V.Length];
        }

        // ---- basic geometry ----
        static float Cross(Vector2 a, Vector2 b) { return a.x * b.y - a.y * b.x; }

        static Vector2 ClosestOnSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            var e = b - a;
            float l = Vector2.Dot(e, e);
            if (l < 1e-12f) return a;
            return a + e * Mathf.Clamp01(Vector2.Dot(p - a, e) / l);
        }

        static bool SegmentsCross(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            float d1 = Cross(b - a, c - a), d2 = Cross(b - a, d - a), d3 = Cross(d - c, a - c), d4 = Cross(d - c, b - c);
            if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0))) return true;
            return false;
        }

        bool ContainsCore(Vector2 p)
        {
            if (V.Length < 3) return false;
            for (int i = 0; i < V.Length; i++)
                if (Cross(V[(i + 1) % V.Length] - V[i], p - V[i]) < 0f) return false;
            return true;
        }

        /// Distance from a point to the core (0 inside a polygon core).
        public float CoreDistance(Vector2 p, out Vector2 closest)
        {
            if (ContainsCore(p)) { closest = p; return 0f; }
            float best = float.MaxValue; closest = V[0];
            for (int i = 0; i < EdgeCount; i++)
            {
                Edge(i, out var a, out var b);
                var c = ClosestOnSegment(p, a, b);
                float d = (p - c).magnitude;
                if (d < best) { best = d; closest = c; }
            }
            return best;
        }

        public bool OverlapPoint(Vector2 p) { return CoreDistance(p, out _) <= R; }

        bool CoresIntersect(Shape2D o)
        {
            foreach (var p in V) if (o.ContainsCore(p)) return true;
            foreach (var p in o.V) if (ContainsCore(p)) return true;
            for (int i = 0; i < EdgeCount; i++)
            {
                Edge(i, out var a, out var b);
                for (int j = 0; j < o.EdgeCount; j++)
                {
                    o.Edge(j, out var c, out var d);
                    if (SegmentsCross(a, b, c, d)) return true;
                }
            }
            return false;
        }

        IEnumerable<Vector2> Axes()
        {
            if (V.Length == 2) { var e = V[1] - V[0]; if (e.sqrMagnitude > 1e-12f) yield return new Vector2(e.y, -e.x).normalized; yield break; }
            if (V.Length < 3) yield break;
            for (int i = 0; i < V.Length; i++) { var e = V[(i + 1) % V.Length] - V[i]; yield return new Vector2(e.y, -e.x).normalized; }
        }

        void Project(Vector2 n, out float min, out float max)
        {
            min = float.MaxValue; max = float.MinValue;
            foreach (var p in V) { float d = Vector2.Dot(p, n); if (d < min) min = d; if (d > max) max = d; }
        }

        /// How this shape (A) lies against another (B).
        public Separation2D SeparationFrom(Shape2D b)
        {
            var s = new Separation2D();
            if (!CoresIntersect(b))
            {
                float best = float.MaxValue; Vector2 pa = V[0], pb = b.V[0];
                foreach (var p in V)
                    for (int j = 0; j < b.EdgeCount; j++)
                    {
                        b.Edge(j, out var c, out var d);
                        var q = ClosestOnSegment(p, c, d);
                        float dist = (p - q).sqrMagnitude;
                        if (dist < best) { best = dist; pa = p; pb = q; }
                    }
                foreach (var p in b.V)
                    for (int j = 0; j < EdgeCount; j++)
                    {
                        Edge(j, out var c, out var d);
                        var q = ClosestOnSegment(p, c, d);
                        float dist = (p - q).sqrMagnitude;
                        if (dist < best) { best = dist; pa = q; pb = p; }
                    }
                float core = Mathf.Sqrt(best);
                var n = core > 1e-6f ? (pa - pb) / core : Fallback(b);
                s.distance = core - R - b.R;
                s.normal = n;
                return s;
            }
            float depth = float.MaxValue; Vector2 axis = Vector2.up;
            var axes = new List<Vector2>(Axes());
            axes.AddRange(b.Axes());
            if (axes.Count == 0) axes.Add(Fallback(b));
            foreach (var ax in axes)
            {
                Project(ax, out var amin, out var amax);
                b.Project(ax, out var bmin, out var bmax);
                float push = bmax - amin; // move A along +ax
                if (push < depth) { depth = push; axis = ax; }
                push = amax - bmin;       // move A along -ax
                if (push < depth) { depth = push; axis = -ax; }
            }
            s.distance = -depth - R - b.R;
            s.normal = axis;
            return s;
        }

        Vector2 Fallback(Shape2D b)
        {
            var d = Center - b.Center;
            return d.sqrMagnitude > 1e-12f ? d.normalized : Vector2.up;
        }

        /// Casts this shape from where it is along dir (unit) against b. Returns false when it does not reach b within maxDistance.
        public bool Cast(Vector2 dir, float maxDistance, Shape2D b, out float t, out Vector2 normal)
        {
            t = 0f; normal = Vector2.zero;
            var start = SeparationFrom(b);
            if (start.distance <= 0f)
            {
                // started inside: a ray reports against its direction, a shape the way out
                normal = V.Length == 1 && R == 0f && dir != Vector2.zero ? -dir : start.normal;
                return true;
            }
            if (dir == Vector2.zero) return false;
            var diff = new List<Vector2>(V.Length * b.V.Length);
            foreach (var q in b.V) foreach (var p in V) diff.Add(q - p);
            var m = Polygon(diff, R + b.R);
            return m.RayFromOrigin(dir, out t, out normal) && t <= maxDistance;
        }

        // Entry of the ray from (0,0) along dir (unit) into this shape, from outside.
        bool RayFromOrigin(Vector2 dir, out float t, out Vector2 normal)
        {
            t = float.MaxValue; normal = Vector2.zero;
            bool hit = false;
            if (V.Length >= 2)
            {
                for (int i = 0; i < EdgeCount; i++)
                {
                    Edge(i, out var a, out var b);
                    var e = b - a;
                    if (e.sqrMagnitude < 1e-12f) continue;
                    var n = new Vector2(e.y, -e.x).normalized;
                    for (int side = 0; side < (V.Length == 2 ? 2 : 1); side++, n = -n)
                    {
                        float dn = Vector2.Dot(dir, n);
                        if (dn >= 0f) continue;
                        var a2 = a + n * R;
                        float tt = Vector2.Dot(a2, n) / dn;
                        if (tt < 0f || tt >= t) continue;
                        float u = Vector2.Dot(dir * tt - a2, e) / e.sqrMagnitude;
                        if (u < -1e-6f || u > 1f + 1e-6f) continue;
                        t = tt; normal = n; hit = true;
                    }
                }
            }
            if (R > 0f)
            {
                foreach (var c in V)
                {
                    var f = -c;
                    float bq = Vector2.Dot(f, dir), cq = Vector2.Dot(f, f) - R * R, disc = bq * bq - cq;
                    if (disc < 0f) continue;
                    float tt = -bq - Mathf.Sqrt(disc);
                    if (tt < 0f || tt >= t) continue;
                    t = tt; normal = (dir * tt - c) / R; hit = true;
                }
            }
            return hit;
        }

        public static Vector2[] Hull(IEnumerable<Vector2> points)
        {
            var p = new List<Vector2>(points);
            p.Sort((a, b) => a.x != b.x ? a.x.CompareTo(b.x) : a.y.CompareTo(b.y));
            var u = new List<Vector2>();
            for (int i = 0; i < p.Count; i++)
                if (u.Count == 0 || (p[i] - u[u.Count - 1]).sqrMagnitude > 1e-12f) u.Add(p[i]);
            if (u.Count < 3) return u.Count == 0 ? new[] { Vector2.zero } : u.ToArray();
            var h = new Vector2[u.Count * 2];
            int k = 0;
            for (int i = 0; i < u.Count; i++)
            {
                while (k >= 2 && Cross(h[k - 1] - h[k - 2], u[i] - h[k - 2]) <= 1e-9f) k--;
                h[k++] = u[i];
            }
            for (int i = u.Count - 2, lo = k + 1; i >= 0; i--)
            {
                while (k >= lo && Cross(h[k - 1] - h[k - 2], u[i] - h[k - 2]) <= 1e-9f) k--;
                h[k++] = u[i];
            }
            Array.Resize(ref h, Math.Max(k - 1, 1));
            if (h.Length == 2 && (h[0] - h[1]).sqrMagnitude < 1e-12f) Array.Resize(ref h, 1);
            return h;
        }
    }
}
