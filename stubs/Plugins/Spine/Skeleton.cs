// Stand-in for Spine's SkeletonData, Skeleton and Bone. The data is a placeholder: it has every
// animation asked for by a non-empty name, each SkeletonData.DefaultAnimationDuration (1 second)
// long until its Duration is set, and a skeleton has every bone asked for, under its root bone.
// Data given animation names holds only those (FindAnimation gives null for others).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Spine
{
    public class SkeletonData
    {
        /// The length of a placeholder animation, in seconds, until the host or a test sets its Duration.
        public const float DefaultAnimationDuration = 1f;

        readonly bool m_Named;

        public ExposedList<Animation> Animations { get; } = new ExposedList<Animation>();

        public SkeletonData(params string[] animationNames)
        {
            foreach (var n in animationNames) Animations.Add(new Animation(n, DefaultAnimationDuration));
            m_Named = animationNames.Length > 0;
        }

        public Animation FindAnimation(string animationName)
        {
            if (animationName == null) throw new ArgumentNullException(nameof(animationName));
            if (animationName.Length == 0) return null;
            foreach (var a in Animations) if (a.name == animationName) return a;
            if (m_Named) return null;
            var created = new Animation(animationName, DefaultAnimationDuration);
            Animations.Add(created);
            return created;
        }
    }

    public class Skeleton
    {
        readonly Dictionary<string, Bone> m_Bones = new Dictionary<string, Bone>();
        readonly Bone m_Root;

        public SkeletonData Data { get; }

        public Skeleton(SkeletonData data)
        {
            Data = data ?? throw new ArgumentNullException(nameof(data));
            m_Root = new Bone("root", null) { placeholder = false };
            m_Bones[m_Root.name] = m_Root;
        }

        public Bone FindBone(string boneName)
        {
            if (boneName == null) throw new ArgumentNullException(nameof(boneName));
            if (!m_Bones.TryGetValue(boneName, out var bone)) m_Bones[boneName] = bone = new Bone(boneName, m_Root);
            return bone;
        }

        // The placeholder has no timelines to pose the bones: these keep the calls and change nothing.
        public void Update(float delta) { }
        public void UpdateWorldTransform() { }
    }

    public class Bone
    {
        internal readonly string name;
        internal float x, y, scaleX = 1f, scaleY = 1f;
        // True until something places the bone: a placeholder bone has no position of its own yet.
        internal bool placeholder = true;

        public Bone Parent { get; }
        public float Rotation { get; set; }
        public float AppliedRotation { get { return Rotation; } }

        internal Bone(string name, Bone parent) { this.name = name; Parent = parent; }

        // The bone's world transform in skeleton space: [a b; c d] and the origin (wx, wy).
        internal void World(out float a, out float b, out float c, out float d, out float wx, out float wy)
        {
            float rad = Rotation * Mathf.Deg2Rad, cos = Mathf.Cos(rad), sin = Mathf.Sin(rad);
            float la = cos * scaleX, lb = -sin * scaleY, lc = sin * scaleX, ld = cos * scaleY;
            if (Parent == null) { a = la; b = lb; c = lc; d = ld; wx = x; wy = y; return; }
            Parent.World(out var pa, out var pb, out var pc, out var pd, out var px, out var py);
            wx = pa * x + pb * y + px;
            wy = pc * x + pd * y + py;
            a = pa * la + pb * lc; b = pa * lb + pb * ld;
            c = pc * la + pd * lc; d = pc * lb + pd * ld;
        }

        // Sets the local position that puts the bone at a skeleton-space point.
        internal void SetWorld(float worldX, float worldY)
        {
            if (Parent == null) { x = worldX; y = worldY; }
            else
            {
                Parent.World(out var a, out var b, out var c, out var d, out var px, out var py);
                float det = a * d - b * c, dx = worldX - px, dy = worldY - py;
                if (Mathf.Abs(det) < 1e-6f) return;
                x = (d * dx - b * dy) / det;
                y = (a * dy - c * dx) / det;
            }
            placeholder = false;
        }

    }
}
