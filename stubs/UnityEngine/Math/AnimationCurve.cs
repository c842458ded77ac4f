// Stand-in for UnityEngine.AnimationCurve and Keyframe: a real curve of keys evaluated by cubic Hermite interpolation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        readonly List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get { return m_Keys.ToArray(); }
            set
            {
                m_Keys.Clear();
                if (value != null) m_Keys.AddRange(value);
                m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }
        public int length { get { return m_Keys.Count; } }
        public Keyframe this[int index] { get { return m_Keys[index]; } }

        /// <summary>
        /// Gives the new key zero in and out tangents, whereas Unity's AddKey(time, value) computes
        /// smooth tangents for the added key.
        /// </summary>
        public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
        public int AddKey(Keyframe key)
        {
            int i = 0;
            while (i < m_Keys.Count && m_Keys[i].time < key.time) i++;
            if (i < m_Keys.Count && m_Keys[i].time == key.time) return -1;
            m_Keys.Insert(i, key);
            return i;
        }

        // Clamped outside the keys; between two keys a cubic Hermite spline on the out/in tangents (a step if either is infinite).
        public float Evaluate(float time)
        {
            // Always clamps before the first key and after the last one, whereas Unity applies the
            // curve's preWrapMode and postWrapMode, which this stub does not have.
            int n = m_Keys.Count;
            if (n == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
            int i = 1;
            while (m_Keys[i].time < time) i++;
            Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float t = (time - k0.time) / dt, t2 = t * t, t3 = t2 * t;
            float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
            return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * m0 + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * m1;
        }

        public override bool Equals(object o) { return o is AnimationCurve c && Equals(c); }
        public bool Equals(AnimationCurve other)
        {
            if (other is null || other.m_Keys.Count != m_Keys.Count) return false;
            for (int i = 0; i < m_Keys.Count; i++) if (!m_Keys[i].Equals(other.m_Keys[i])) return false;
            return true;
        }
        public override int GetHashCode() { return m_Keys.Count; }
    }
}
