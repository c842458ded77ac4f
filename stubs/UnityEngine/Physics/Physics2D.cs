// Stand-in for Unity's Physics2D: the fixed step (bodies, joints, contacts and their trigger/collision messages),
// the layer collision matrix, ignored pairs, and the overlap/ray/shape queries, all from the colliders' shapes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics2D
    {
        internal const int IgnoreRaycastLayer = 1 << 2;
        internal const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        internal const int AllLayers = -1;
        internal const float ContactOffset = 0.01f;

        sealed class Pair
        {
            public Collider2D a, b;
            public bool trigger;
            public Separation2D sep; // a against b
        }

        static readonly List<Collider2D> s_Colliders = new List<Collider2D>();
        static readonly HashSet<Collider2D> s_Registered = new HashSet<Collider2D>();
        static readonly List<Rigidbody2D> s_Bodies = new List<Rigidbody2D>();
        static readonly List<Joint2D> s_Joints = new List<Joint2D>();
        static readonly int[] s_IgnoredLayers = new int[32];
        static readonly HashSet<(int, int)> s_IgnoredPairs = new HashSet<(int, int)>();
        static Dictionary<(int, int), Pair> s_Pairs = new Dictionary<(int, int), Pair>();
        static Vector2 s_Gravity = new Vector2(0f, -9.81f);

        static Physics2D() { Engine.ResetHooks += Reset; }

        static void Reset()
        {
            s_Colliders.Clear(); s_Registered.Clear(); s_Bodies.Clear(); s_Joints.Clear(); s_Pairs.Clear();
            Array.Clear(s_IgnoredLayers, 0, 32); s_IgnoredPairs.Clear();
            s_Gravity = new Vector2(0f, -9.81f);
            autoSimulation = true;
        }

        public static bool autoSimulation { get; set; } = true;
        /// <summary>
        /// This does nothing in the stub, unlike Unity, where it pushes transform changes into the
        /// physics world. Here every query and step rebuilds shapes from the current transforms, so
        /// a moved transform is seen at once, even where Unity with automatic syncing off would
        /// still use the old pose.
        /// </summary>
        public static void SyncTransforms() { }

        // ---- registration ----
        internal static void Register(Collider2D c) { if (s_Registered.Add(c)) s_Colliders.Add(c); }
        internal static void Unregister(Collider2D c)
        {
            if (!s_Registered.Remove(c)) return;
            s_Colliders.Remove(c);
            foreach (var kv in s_Pairs.Where(p => p.Value.a == (object)c || p.Value.b == (object)c).ToList())
            {
                s_Pairs.Remove(kv.Key);
                SendPair(kv.Value, "Exit", false);
            }
        }
        internal static void Register(Rigidbody2D rb) { if (!s_Bodies.Contains(rb)) s_Bodies.Add(rb); }
        internal static void Unregister(Rigidbody2D rb) { s_Bodies.Remove(rb); }
        internal static void Register(Joint2D j) { if (!s_Joints.Contains(j)) s_Joints.Add(j); }
        internal static void Unregister(Joint2D j) { s_Joints.Remove(j); }

        /// A collider takes part in the simulation and the queries.
        internal static bool IsLive(Collider2D c)
        {
            if (ReferenceEquals(c, null) || c.m_Destroyed || !s_Registered.Contains(c)) return false;
            var rb = c.attachedRigidbody;
            return rb == null || rb.simulated;
        }

        static RigidbodyType2D Kind(Rigidbody2D rb) { return rb == null ? RigidbodyType2D.Static : rb.bodyType; }

        // ---- layer matrix and ignored pairs ----
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) throw new ArgumentOutOfRangeException("layer1", "Layer numbers must be between 0 and 31.");
            if (ignore) { s_IgnoredLayers[layer1] |= 1 << layer2; s_IgnoredLayers[layer2] |= 1 << layer1; }
            else { s_IgnoredLayers[layer1] &= ~(1 << layer2); s_IgnoredLayers[layer2] &= ~(1 << layer1); }
        }

        static (int, int) Key(Object a, Object b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null) throw new ArgumentNullException(collider1 == null ? "collider1" : "collider2");
            if (ignore) s_IgnoredPairs.Add(Key(collider1, collider2)); else s_IgnoredPairs.Remove(Key(collider1, collider2));
        }

        public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2)
        {
            if (collider1 == null || collider2 == null) return false;
            return s_IgnoredPairs.Contains(Key(collider1, collider2));
        }

        static bool ShouldCollide(Collider2D a, Collider2D b)
        {
            int la = a.gameObject.layer, lb = b.gameObject.layer;
            if ((s_IgnoredLayers[la & 31] & (1 << (lb & 31))) != 0) return false;
            if (s_IgnoredPairs.Contains(Key(a, b))) return false;
            if (s_Joints.Count == 0) return true;
            var ra = a.attachedRigidbody; var rb = b.attachedRigidbody;
            foreach (var j in s_Joints)
                if (!j.enableCollision && j.connectedBody != null && j.isActiveAndEnabled)
                {
                    var own = j.ownBody;
                    if ((own == ra && j.connectedBody == rb) || (own == rb && j.connectedBody == ra)) return false;
                }
            return true;
        }

        // ---- the fixed step ----
        public static bool Simulate(float step)
        {
            if (step <= 0f) return false;
            Physics3D.Step(step);
            foreach (var rb in s_Bodies.ToArray())
                if (rb && rb.simulated) rb.Integrate(step, s_Gravity);
            foreach (var j in s_Joints.ToArray())
                if (j && j.isActiveAndEnabled) j.Solve(step);
            var live = s_Colliders.Where(IsLive).ToList();
            var shapes = live.Select(c => c.WorldShape()).ToArray();
            var bodies = live.Select(c => c.attachedRigidbody).ToArray();
            ResolvePenetrations(live, shapes, bodies);
            foreach (var rb in s_Bodies.ToArray())
                if (rb && rb.simulated) rb.UpdateSleep(step);
            UpdateContacts(live, shapes, bodies);
            return true;
        }

        // Solid contacts push dynamic bodies out of what they ran into and stop their motion into it.
        static void ResolvePenetrations(List<Collider2D> live, Shape2D[] shapes, Rigidbody2D[] bodies)
        {
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    var a = live[i]; var b = live[j];
                    var ra = bodies[i]; var rb = bodies[j];
                    if (a.isTrigger || b.isTrigger || (ra != null && ra == rb)) continue;
                    bool da = Kind(ra) == RigidbodyType2D.Dynamic, db = Kind(rb) == RigidbodyType2D.Dynamic;
                    if (!da && !db) continue;
                    if (!shapes[i].AabbOverlaps(shapes[j], 0f) || !ShouldCollide(a, b)) continue;
                    var sep = shapes[i].SeparationFrom(shapes[j]);
                    if (sep.distance >= 0f) continue;
                    float depth = -sep.distance, wa = da ? 1f : 0f, wb = db ? 1f : 0f;
                    if (da && db) { wa = rb.mass / (ra.mass + rb.mass); wb = 1f - wa; }
                    if (da) Push(ra, sep.normal, depth * wa, live, shapes, bodies);
                    if (db) Push(rb, -sep.normal, depth * wb, live, shapes, bodies);
                }
        }

        /// <summary>
        /// Only position moves, and only the velocity into the normal is removed. Unlike Unity, a
        /// contact here never rotates a body, never bounces and applies no friction. The pushed
        /// body's shapes are rebuilt so later pairs in the same pass see its new place.
        /// </summary>
        static void Push(Rigidbody2D body, Vector2 normal, float depth, List<Collider2D> live, Shape2D[] shapes, Rigidbody2D[] bodies)
        {
            body.position += normal * depth;
            var v = body.velocity;
            float vn = Vector2.Dot(v, normal);
            if (vn < 0f) body.velocity = v - normal * vn;
            for (int k = 0; k < live.Count; k++)
                if (bodies[k] == body) shapes[k] = live[k].WorldShape();
        }

        static void UpdateContacts(List<Collider2D> live, Shape2D[] shapes, Rigidbody2D[] bodies)
        {
            var now = new Dictionary<(int, int), Pair>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    var a = live[i]; var b = live[j];
                    var ra = bodies[i]; var rb = bodies[j];
                    if (ra != null && ra == rb) continue;
                    var ka = Kind(ra); var kb = Kind(rb);
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (trigger ? ka == RigidbodyType2D.Static && kb == RigidbodyType2D.Static
                                : ka != RigidbodyType2D.Dynamic && kb != RigidbodyType2D.Dynamic) continue;
                    float margin = trigger ? 0f : ContactOffset;
                    if (!shapes[i].AabbOverlaps(shapes[j], margin) || !ShouldCollide(a, b)) continue;
                    var sep = shapes[i].SeparationFrom(shapes[j]);
                    if (sep.distance > margin) continue;
                    now[Key(a, b)] = new Pair { a = a, b = b, trigger = trigger, sep = sep };
                }
            var old = s_Pairs;
            s_Pairs = now;
            foreach (var kv in old)
                if (!now.TryGetValue(kv.Key, out var p) || p.trigger != kv.Value.trigger) SendPair(kv.Value, "Exit", false);
            foreach (var kv in now.ToList())
            {
                if (!s_Pairs.ContainsKey(kv.Key)) continue; // ended meanwhile by a disabled collider
                bool stay = old.TryGetValue(kv.Key, out var p) && p.trigger == kv.Value.trigger;
                if (!stay && !kv.Value.trigger)
                    foreach (var body in new[] { kv.Value.a.attachedRigidbody, kv.Value.b.attachedRigidbody })
                        if (body != null) body.WakeUp();
                SendPair(kv.Value, stay ? "Stay" : "Enter", true);
            }
        }

        static void SendPair(Pair p, string phase, bool touching)
        {
            if (p.trigger)
            {
                Send(p.a, "OnTrigger" + phase + "2D", p.b);
                Send(p.b, "OnTrigger" + phase + "2D", p.a);
                return;
            }
            Send(p.a, "OnCollision" + phase + "2D", new Collision2D(p.b, touching, p.sep.normal));
            Send(p.b, "OnCollision" + phase + "2D", new Collision2D(p.a, touching, -p.sep.normal));
        }

        // Unity tells the collider's object and, when it is another object, the object of its body.
        static void Send(Collider2D self, string message, object arg)
        {
            if (ReferenceEquals(self.gameObject, null)) return;
            Engine.SendToScripts(self.gameObject, message, arg);
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) Engine.SendToScripts(rb.gameObject, message, arg);
        }

        internal static bool IsTouchingLayers(Rigidbody2D body, int layerMask)
        {
            foreach (var p in s_Pairs.Values)
            {
                if (p.a.attachedRigidbody == body && (layerMask & (1 << p.b.gameObject.layer)) != 0) return true;
                if (p.b.attachedRigidbody == body && (layerMask & (1 << p.a.gameObject.layer)) != 0) return true;
            }
            return false;
        }

        // ---- queries ----
        static bool InMask(Collider2D c, int layerMask) { return (layerMask & (1 << c.gameObject.layer)) != 0; }

        static List<Collider2D> Overlapping(Shape2D shape, Func<Collider2D, bool> accept)
        {
            var result = new List<Collider2D>();
            foreach (var c in s_Colliders.ToArray())
            {
                if (!IsLive(c) || !accept(c)) continue;
                var s = c.WorldShape();
                if (shape.AabbOverlaps(s, 0f) && shape.SeparationFrom(s).distance <= 0f) result.Add(c);
            }
            return result;
        }

        static int Copy<T>(List<T> found, T[] results)
        {
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        internal static int CopyHits(List<RaycastHit2D> hits, RaycastHit2D[] results) { return Copy(hits, results); }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            return Overlapping(Shape2D.Circle(point, radius), c => InMask(c, layerMask)).FirstOrDefault();
        }
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            return Overlapping(Shape2D.Circle(point, radius), c => InMask(c, layerMask)).ToArray();
        }
        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            return Copy(Overlapping(Shape2D.Circle(point, radius), c => InMask(c, layerMask)), results);
        }
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            return Overlapping(Shape2D.Point(point), c => InMask(c, layerMask)).ToArray();
        }

        static List<Collider2D> OverlapColliderList(Collider2D collider, ContactFilter2D filter)
        {
            if (!IsLive(collider)) return new List<Collider2D>();
            return Overlapping(collider.WorldShape(), c => filter.Accepts(c) && !collider.SameBody(c));
        }
        public static int OverlapCollider(Collider2D collider, ContactFilter2D contactFilter, Collider2D[] results)
        {
            return Copy(OverlapColliderList(collider, contactFilter), results);
        }

        /// Casts a shape and returns the hits by distance.
        internal static List<RaycastHit2D> CastShape(Shape2D shape, Vector2 direction, float distance, Func<Collider2D, bool> accept)
        {
            var dir = direction.sqrMagnitude > 1e-12f ? direction.normalized : Vector2.zero;
            if (float.IsNaN(distance) || distance < 0f) distance = 0f;
            var hits = new List<RaycastHit2D>();
            foreach (var c in s_Colliders.ToArray())
            {
                if (!IsLive(c) || !accept(c)) continue;
                if (!shape.Cast(dir, distance, c.WorldShape(), out float t, out var normal)) continue;
                hits.Add(new RaycastHit2D { m_Collider = c, normal = normal, distance = t });
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return CastShape(Shape2D.Point(origin), direction, distance, c => InMask(c, layerMask)).FirstOrDefault();
        }
        public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = Mathf.Infinity)
        {
            return Copy(CastShape(Shape2D.Point(origin), direction, distance, contactFilter.Accepts), results);
        }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return CastShape(Shape2D.Point(origin), direction, distance, c => InMask(c, layerMask)).ToArray();
        }
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Copy(CastShape(Shape2D.Point(origin), direction, distance, c => InMask(c, layerMask)), results);
        }
        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
        {
            return CastShape(Shape2D.Point(start), end - start, (end - start).magnitude, c => InMask(c, layerMask)).ToArray();
        }
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return CastShape(Shape2D.Circle(origin, radius), direction, distance, c => InMask(c, layerMask)).FirstOrDefault();
        }
        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Copy(CastShape(Shape2D.Circle(origin, radius), direction, distance, c => InMask(c, layerMask)), results);
        }
    }
}
