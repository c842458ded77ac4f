// Stand-in for UnityEngine.Transform: a real hierarchy with local position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        protected Transform() { }

        internal void TakeOver(Transform old)
        {
            m_LocalPosition = old.m_LocalPosition; m_LocalRotation = old.m_LocalRotation; m_LocalScale = old.m_LocalScale;
            m_Parent = old.m_Parent;
            if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(old)] = this;
            m_Children.AddRange(old.m_Children);
            foreach (var c in m_Children) c.m_Parent = this;
        }

        public bool hasChanged { get; set; }
        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; hasChanged = true; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; hasChanged = true; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); } }

        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

        public Matrix4x4 localToWorldMatrix
        {
            get { var m = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale); return m_Parent == null ? m : m_Parent.localToWorldMatrix * m; }
        }
        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        /// <summary>
        /// Built from position, rotation and lossyScale instead of the matrix, so under a rotated
        /// parent with non-uniform scale this and TransformVector can differ from Unity, which
        /// keeps the skew.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
        public Vector3 TransformVector(Vector3 v) { return rotation * Vector3.Scale(lossyScale, v); }
        public Vector3 InverseTransformVector(Vector3 v)
        {
            var s = lossyScale; var r = Quaternion.Inverse(rotation) * v;
            return new Vector3(s.x == 0 ? 0 : r.x / s.x, s.y == 0 ? 0 : r.y / s.y, s.z == 0 ? 0 : r.z / s.z);
        }

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
        public void Translate(Vector3 translation, Space relativeTo) { position += relativeTo == Space.World ? translation : TransformDirection(translation); }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
        public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }
        public void Translate(Vector3 translation, Transform relativeTo) { position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation; }
        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
        public void Rotate(float x, float y, float z, Space relativeTo) { Rotate(new Vector3(x, y, z), relativeTo); }
        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * q; else rotation = q * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp) { var d = worldPosition - position; if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp); }

        // ---- hierarchy ----
        public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
        public Transform root { get { var t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
        public int childCount { get { return m_Children.Count; } }
        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this || ReferenceEquals(p, m_Parent)) return;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            m_Parent?.m_Children.Remove(this);
            m_Parent = p;
            p?.m_Children.Add(this);
            if (p != null) gameObject.m_Scene = p.gameObject.m_Scene;
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                var ps = p == null ? Vector3.one : p.lossyScale;
                m_LocalScale = new Vector3(ps.x == 0 ? ws.x : ws.x / ps.x, ps.y == 0 ? ws.y : ws.y / ps.y, ps.z == 0 ? ws.z : ws.z / ps.z);
            }
            bool nowActive = gameObject.activeInHierarchy;
            if (wasActive && !nowActive) Engine.Deactivate(gameObject, true);
            else if (!wasActive && nowActive) Engine.Activate(gameObject);
        }
        public Transform GetChild(int index) { return m_Children[index]; }
        public Transform Find(string n)
        {
            Transform cur = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in cur.m_Children) if (!c.m_Destroyed && c.name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }
        public Transform FindChild(string n) { return Find(n); }
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.m_Parent) if (t == p) return true; return false; }
        public void DetachChildren() { foreach (var c in m_Children.ToArray()) c.SetParent(null); }
        /// <summary>
        /// Every root gives 0 and SetSiblingIndex ignores roots, where Unity orders root objects
        /// within their scene.
        /// </summary>
        public int GetSiblingIndex() { return m_Parent == null ? 0 : m_Parent.m_Children.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            if (m_Parent == null) return;
            var l = m_Parent.m_Children; l.Remove(this); l.Insert(Mathf.Clamp(index, 0, l.Count), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { if (m_Parent != null) SetSiblingIndex(m_Parent.m_Children.Count); }
        public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }
    }
}
