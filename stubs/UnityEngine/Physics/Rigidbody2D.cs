// Stand-in for Unity's Rigidbody2D: a body that the fixed step moves by its velocity, forces, gravity and MovePosition.
namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public enum RigidbodySleepMode2D { NeverSleep = 0, StartAwake = 1, StartAsleep = 2 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public sealed class Rigidbody2D : Component
    {
        [SerializeField] RigidbodyType2D m_BodyType = RigidbodyType2D.Dynamic;
        [SerializeField] bool m_Simulated = true;
        [SerializeField] float m_Mass = 1f;
        [SerializeField] RigidbodySleepMode2D m_SleepMode = RigidbodySleepMode2D.StartAwake;
        [SerializeField] Vector2 m_Velocity;
        public float drag;
        internal float angularDrag = 0.05f;
        public float gravityScale = 1f;
        public bool freezeRotation;

        internal float m_AngularVelocity;
        internal Vector2 m_Force;
        internal float m_Torque;
        internal Vector2? m_MoveTo;
        internal bool m_Sleeping;
        internal float m_SlowTime;
        bool m_Registered;

        public RigidbodyType2D bodyType
        {
            get { return m_BodyType; }
            set { m_BodyType = value; if (value == RigidbodyType2D.Static) { m_Velocity = Vector2.zero; m_AngularVelocity = 0f; } WakeUp(); }
        }
        public bool isKinematic
        {
            get { return m_BodyType == RigidbodyType2D.Kinematic; }
            set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }
        public bool simulated { get { return m_Simulated; } set { m_Simulated = value; } }
        public float mass { get { return m_Mass; } set { m_Mass = Mathf.Max(value, 0.0001f); } }
        public RigidbodySleepMode2D sleepMode { get { return m_SleepMode; } set { m_SleepMode = value; if (value == RigidbodySleepMode2D.NeverSleep) WakeUp(); } }

        public Vector2 velocity
        {
            get { return m_Velocity; }
            set { if (m_BodyType == RigidbodyType2D.Static) return; m_Velocity = value; if (value != Vector2.zero) WakeUp(); }
        }

        public Vector2 position
        {
            get { return transform.position; }
            set { var p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); }
        }

        public void MovePosition(Vector2 position) { m_MoveTo = position; WakeUp(); }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) m_Velocity += force / m_Mass; else m_Force += force;
            WakeUp();
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (m_BodyType != RigidbodyType2D.Dynamic || freezeRotation) return;
            // The torque and its impulse are divided by mass here, while Unity divides them by the
            // body's rotational inertia.
            if (mode == ForceMode2D.Impulse) m_AngularVelocity += torque / m_Mass * Mathf.Rad2Deg; else m_Torque += torque;
            WakeUp();
        }

        public bool IsSleeping() { return m_Sleeping; }
        public bool IsAwake() { return !m_Sleeping; }
        public void Sleep() { m_Sleeping = true; m_Velocity = Vector2.zero; m_AngularVelocity = 0f; m_Force = Vector2.zero; m_Torque = 0f; }
        public void WakeUp() { m_Sleeping = false; m_SlowTime = 0f; }

        public bool IsTouchingLayers(int layerMask = Physics2D.AllLayers) { return Physics2D.IsTouchingLayers(this, layerMask); }

        // One fixed step of motion.
        internal void Integrate(float dt, Vector2 gravity)
        {
            if (m_BodyType == RigidbodyType2D.Static) { m_MoveTo = null; m_Sleeping = true; return; }
            // A pending MovePosition sets the position directly and skips that step's velocity,
            // gravity and forces, while Unity moves the body to that point over the step, giving
            // it the velocity needed to get there so that it can interact with what it meets on
            // the way.
            if (m_MoveTo.HasValue) { position = m_MoveTo.Value; m_MoveTo = null; }
            else if (!m_Sleeping)
            {
                if (m_BodyType == RigidbodyType2D.Dynamic)
                {
                    m_Velocity += (gravity * gravityScale + m_Force / m_Mass) * dt;
                    m_Velocity *= 1f / (1f + dt * drag);
                    m_AngularVelocity += m_Torque / m_Mass * Mathf.Rad2Deg * dt;
                    m_AngularVelocity *= 1f / (1f + dt * angularDrag);
                }
                if (freezeRotation) m_AngularVelocity = 0f;
                if (m_Velocity != Vector2.zero) position += m_Velocity * dt;
                if (m_AngularVelocity != 0f) { var e = transform.eulerAngles; e.z += m_AngularVelocity * dt; transform.eulerAngles = e; }
            }
            m_Force = Vector2.zero; m_Torque = 0f;
        }

        // After contacts: a body that stays still for half a second falls asleep.
        internal void UpdateSleep(float dt)
        {
            if (m_SleepMode == RigidbodySleepMode2D.NeverSleep || m_Sleeping) return;
            bool slow = m_Velocity.sqrMagnitude < 0.0001f && Mathf.Abs(m_AngularVelocity) < 2f;
            m_SlowTime = slow ? m_SlowTime + dt : 0f;
            if (m_SlowTime >= 0.5f) Sleep();
        }

        internal override void OnEngineEnable()
        {
            if (m_Registered) return;
            m_Registered = true;
            if (m_SleepMode == RigidbodySleepMode2D.StartAsleep) m_Sleeping = true;
            Physics2D.Register(this);
        }
        internal override void OnEngineDisable() { m_Registered = false; Physics2D.Unregister(this); }
        internal override void OnEngineDestroy() { m_Registered = false; Physics2D.Unregister(this); base.OnEngineDestroy(); }
    }
}
