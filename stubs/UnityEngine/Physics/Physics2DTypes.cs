// Stand-in for Unity's 2D physics results and filters: RaycastHit2D, ContactFilter2D, Collision2D, ContactPoint2D.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        internal Collider2D m_Collider;
        /// <summary>
        /// Unity lets any code set normal and distance, but here only this assembly can; point,
        /// fraction and rigidbody are not here at all.
        /// </summary>
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider2D collider { get { return m_Collider; } }
        public Transform transform
        {
            get { var rb = m_Collider != null ? m_Collider.attachedRigidbody : null; return rb != null ? rb.transform : m_Collider != null ? m_Collider.transform : null; }
        }
        public static implicit operator bool(RaycastHit2D hit) { return hit.m_Collider != null; }
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;

        public void SetLayerMask(LayerMask layerMask) { this.layerMask = layerMask; useLayerMask = true; }

        internal bool Accepts(Collider2D c)
        {
            return (useTriggers || !c.isTrigger) && (!useLayerMask || (layerMask.value & (1 << c.gameObject.layer)) != 0);
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 normal { get; internal set; }
    }

    public class Collision2D
    {
        readonly ContactPoint2D[] m_Contacts;

        // Told to self: collider is the other one, the normal points from it towards self.
        internal Collision2D(Collider2D other, bool touching, Vector2 normal)
        {
            collider = other;
            rigidbody = other.attachedRigidbody;
            // A collision here holds one contact or none, while Unity's can hold more than one for
            // the same pair.
            m_Contacts = touching ? new[] { new ContactPoint2D { normal = normal } } : new ContactPoint2D[0];
        }

        public Collider2D collider { get; }
        public Rigidbody2D rigidbody { get; }
        public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : collider.gameObject; } }
        public ContactPoint2D GetContact(int index)
        {
            if (index < 0 || index >= m_Contacts.Length) throw new System.ArgumentOutOfRangeException(nameof(index), "Index out of bounds.");
            return m_Contacts[index];
        }
        public int GetContacts(ContactPoint2D[] contacts)
        {
            int n = System.Math.Min(contacts.Length, m_Contacts.Length);
            for (int i = 0; i < n; i++) contacts[i] = m_Contacts[i];
            return n;
        }
    }
}
