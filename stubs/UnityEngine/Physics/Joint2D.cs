// Stand-in for Unity's 2D joints: a DistanceJoint2D holds its connected body at its distance each fixed step.
namespace UnityEngine
{
    /// <summary>
    /// Joints register with Physics2D while enabled and are solved once per fixed step. The
    /// distance joint moves positions and cancels relative velocity along its anchor line directly,
    /// split by mass.
    /// </summary>
    public abstract class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
        public bool enableCollision;

        internal Rigidbody2D ownBody { get { return m_GameObject != null ? m_GameObject.GetComponent<Rigidbody2D>() : null; } }
        internal abstract void Solve(float dt);

        internal override void OnEngineEnable() { Physics2D.Register(this); }
        internal override void OnEngineDisable() { Physics2D.Unregister(this); }
        internal override void OnEngineDestroy() { Physics2D.Unregister(this); base.OnEngineDestroy(); }
    }

    public abstract class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor;
        internal Vector2 connectedAnchor;
    }

    public sealed class DistanceJoint2D : AnchoredJoint2D
    {
        public bool autoConfigureDistance = true;
        public float distance = 1f;
        bool m_Configured;

        internal override void Solve(float dt)
        {
            var own = ownBody; var other = connectedBody;
            if (own == null || other == null || !own.simulated || !other.simulated) return;
            Vector2 pa = transform.TransformPoint(anchor), pb = other.transform.TransformPoint(connectedAnchor);
            var d = pb - pa;
            float len = d.magnitude;
            if (autoConfigureDistance && !m_Configured) { distance = len; m_Configured = true; }
            if (len < 1e-6f || Mathf.Abs(len - distance) < 1e-5f) return;
            bool da = own.bodyType == RigidbodyType2D.Dynamic, db = other.bodyType == RigidbodyType2D.Dynamic;
            if (!da && !db) return;
            float wa = da ? (db ? other.mass / (own.mass + other.mass) : 1f) : 0f, wb = db ? 1f - wa : 0f;
            var n = d / len;
            float err = len - distance;
            if (wa > 0f) own.position += n * err * wa;
            if (wb > 0f) other.position -= n * err * wb;
            float rel = Vector2.Dot(other.velocity - own.velocity, n);
            if (wa > 0f) own.velocity += n * rel * wa;
            if (wb > 0f) other.velocity -= n * rel * wb;
        }
    }
}
