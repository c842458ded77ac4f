// Stand-in for Unity's 3D physics as far as the game uses it: rigidbodies fall, settle on colliders (by their
// bounding boxes), fall asleep, and report OnCollisionEnter/Stay/Exit. Stepped from the fixed step with the 2D world.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Stands in for 3D physics using axis-aligned bounds only. Each step integrates awake bodies
    /// and pushes each body out of overlapping colliders along the shortest axis. It lets slow
    /// bodies fall asleep and sends OnCollisionEnter, Stay and Exit by comparing this step's
    /// overlapping pairs with the last.
    /// </summary>
    public class Collider : Component
    {
        internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }

        internal Rigidbody body
        {
            get
            {
                for (var t = m_GameObject?.transform; t != null; t = t.m_Parent)
                    foreach (var c in t.gameObject.m_Components)
                        if (c is Rigidbody rb && !rb.m_Destroyed) return rb;
                return null;
            }
        }

        internal Bounds BoxToWorld(Vector3 center, Vector3 size)
        {
            var h = size * 0.5f;
            var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(transform.TransformPoint(center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z)));
            return b;
        }

        internal override void OnEngineEnable() { Physics3D.Register(this); }
        internal override void OnEngineDisable() { Physics3D.Unregister(this); }
        internal override void OnEngineDestroy() { Physics3D.Unregister(this); base.OnEngineDestroy(); }
    }

    // A unit box, sized by its transform.
    public class BoxCollider : Collider
    {
        /// <summary>
        /// Unity's BoxCollider has center and size fields; here it is always the unit cube at the
        /// transform. A rotated box grows to the axis-aligned box around its corners.
        /// </summary>
        internal override Bounds WorldBounds() { return BoxToWorld(Vector3.zero, Vector3.one); }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        internal override Bounds WorldBounds()
        {
            var s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            return new Bounds(transform.position, Vector3.one * (2f * r));
        }
    }

    /// <summary>
    /// Unlike Unity's capsule with Move, this controller has only the base bounds: a zero-size box
    /// at the transform's position.
    /// </summary>
    public class CharacterController : Collider { }

    public struct RaycastHit { }

    public class Collision
    {
        readonly Collider m_Collider;
        internal Collision(Collider other) { m_Collider = other; rigidbody = other.body; }
        public Rigidbody rigidbody { get; }
        public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : m_Collider.gameObject; } }
    }

    public class Rigidbody : Component
    {
        [SerializeField] internal Vector3 m_Velocity;
        public float drag;
        public float angularDrag = 0.05f;
        internal Vector3 m_AngularVelocity, m_Force, m_Torque;
        internal bool m_Sleeping;
        internal float m_SlowTime;

        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; if (value != Vector3.zero) WakeUp(); } }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public void AddForce(Vector3 force) { m_Force += force; WakeUp(); }
        public void AddTorque(Vector3 torque) { m_Torque += torque; WakeUp(); }
        public bool IsSleeping() { return m_Sleeping; }
        void WakeUp() { m_Sleeping = false; m_SlowTime = 0f; }

        internal void Integrate(float dt)
        {
            if (m_Sleeping) { m_Force = m_Torque = Vector3.zero; return; }
            // Gravity reaches every awake body, where Unity skips it for kinematic bodies or with
            // useGravity off. AddForce is added straight to acceleration, as if the mass were 1,
            // where Unity's default force mode divides by mass.
            m_Velocity += (Physics3D.gravity + m_Force) * dt;
            m_Velocity *= 1f / (1f + dt * drag);
            m_AngularVelocity += m_Torque * dt;
            m_AngularVelocity *= 1f / (1f + dt * angularDrag);
            m_Force = m_Torque = Vector3.zero;
            position += m_Velocity * dt;
            if (m_AngularVelocity != Vector3.zero)
                transform.rotation = Quaternion.Euler(m_AngularVelocity * (Mathf.Rad2Deg * dt)) * transform.rotation;
        }

        internal void Settle(float dt)
        {
            float energy = 0.5f * (m_Velocity.sqrMagnitude + m_AngularVelocity.sqrMagnitude);
            m_SlowTime = energy < 0.005f ? m_SlowTime + dt : 0f;
            if (m_SlowTime >= 0.5f) { m_Sleeping = true; m_Velocity = m_AngularVelocity = Vector3.zero; }
        }

        internal override void OnEngineEnable() { Physics3D.Register(this); }
        internal override void OnEngineDisable() { Physics3D.Unregister(this); }
        internal override void OnEngineDestroy() { Physics3D.Unregister(this); base.OnEngineDestroy(); }
    }

    internal static class Physics3D
    {
        internal static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        static readonly List<Collider> s_Colliders = new List<Collider>();
        static readonly List<Rigidbody> s_Bodies = new List<Rigidbody>();
        static HashSet<(Collider, Collider)> s_Pairs = new HashSet<(Collider, Collider)>();

        static Physics3D() { Engine.ResetHooks += () => { s_Colliders.Clear(); s_Bodies.Clear(); s_Pairs.Clear(); }; }

        internal static void Register(Collider c) { if (!s_Colliders.Contains(c)) s_Colliders.Add(c); }
        internal static void Unregister(Collider c)
        {
            if (!s_Colliders.Remove(c)) return;
            foreach (var p in s_Pairs.Where(p => p.Item1 == (object)c || p.Item2 == (object)c).ToList())
            {
                s_Pairs.Remove(p);
                Send(p, "OnCollisionExit");
            }
        }
        internal static void Register(Rigidbody rb) { if (!s_Bodies.Contains(rb)) s_Bodies.Add(rb); }
        internal static void Unregister(Rigidbody rb) { s_Bodies.Remove(rb); }

        internal static void Step(float dt)
        {
            if (s_Bodies.Count == 0 && s_Pairs.Count == 0) return;
            foreach (var rb in s_Bodies.ToArray()) rb.Integrate(dt);
            var live = s_Colliders.Where(c => c && c.gameObject.activeInHierarchy).ToList();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var rb in s_Bodies.ToArray())
            {
                foreach (var own in live.Where(c => c.body == rb))
                    foreach (var other in live)
                    {
                        if (other.body == rb) continue;
                        var a = own.WorldBounds(); var b = other.WorldBounds();
                        if (!a.Intersects(b)) continue;
                        now.Add(other.GetInstanceID() < own.GetInstanceID() ? (other, own) : (own, other));
                        if (rb.m_Sleeping) continue;
                        // push out along the axis of least overlap, stop motion into the surface and rub off the rest
                        var push = Vector3.zero; float least = float.MaxValue;
                        for (int axis = 0; axis < 3; axis++)
                        {
                            float up = b.max[axis] - a.min[axis], down = a.max[axis] - b.min[axis];
                            if (up < least) { least = up; push = Vector3.zero; push[axis] = up; }
                            if (down < least) { least = down; push = Vector3.zero; push[axis] = -down; }
                        }
                        if (other.body != null && !other.body.m_Sleeping) push *= 0.5f;
                        rb.position += push;
                        var n = push.normalized;
                        float vn = Vector3.Dot(rb.m_Velocity, n);
                        if (vn < 0f) rb.m_Velocity -= n * vn;
                        rb.m_Velocity = Vector3.Lerp(rb.m_Velocity, Vector3.Project(rb.m_Velocity, n), Mathf.Clamp01(5f * dt));
                        rb.m_AngularVelocity *= Mathf.Clamp01(1f - 5f * dt);
                    }
                rb.Settle(dt);
            }
            var old = s_Pairs;
            s_Pairs = now;
            foreach (var p in old) if (!now.Contains(p)) Send(p, "OnCollisionExit");
            foreach (var p in now.ToList()) if (s_Pairs.Contains(p)) Send(p, old.Contains(p) ? "OnCollisionStay" : "OnCollisionEnter");
        }

        static void Send((Collider, Collider) p, string message)
        {
            SendTo(p.Item1, message, new Collision(p.Item2));
            SendTo(p.Item2, message, new Collision(p.Item1));
        }

        static void SendTo(Collider self, string message, Collision arg)
        {
            if (ReferenceEquals(self.gameObject, null)) return;
            Engine.SendToScripts(self.gameObject, message, arg);
            var rb = self.body;
            if (rb != null && rb.gameObject != self.gameObject) Engine.SendToScripts(rb.gameObject, message, arg);
        }
    }
}
