// Stand-in for spine-unity's BoneFollower, SkeletonUtilityBone, the SpineBone attribute and the bone
// extensions. A follower keeps its transform on its bone after each frame. A placeholder bone has no
// place of its own, so the first follower to bind it puts it where the follower already stands.
using UnityEngine;

namespace Spine.Unity
{
    public class BoneFollower : MonoBehaviour
    {
        public SkeletonRenderer skeletonRenderer;
        public string boneName;
        public bool followLocalScale;
        Bone m_Bone;

        public SkeletonRenderer SkeletonRenderer
        {
            get { return skeletonRenderer; }
            set { skeletonRenderer = value; m_Bone = null; }
        }

        public bool SetBone(string name)
        {
            boneName = name;
            m_Bone = null;
            return Bind();
        }

        bool Bind()
        {
            if (skeletonRenderer == null || string.IsNullOrEmpty(boneName) || skeletonRenderer.Skeleton == null) return false;
            m_Bone = skeletonRenderer.Skeleton.FindBone(boneName);
            // Unlike spine-unity's follower, which only reads its bone, this one writes a
            // placeholder bone's position and scale from the follower's own transform.
            if (m_Bone.placeholder)
            {
                var p = skeletonRenderer.transform.InverseTransformPoint(transform.position);
                m_Bone.SetWorld(p.x, p.y);
                m_Bone.scaleX = transform.localScale.x;
                m_Bone.scaleY = transform.localScale.y;
            }
            return true;
        }

        void LateUpdate()
        {
            if (m_Bone == null && !Bind()) return;
            // No rotation is followed here, while spine-unity's follower can turn with its bone.
            m_Bone.World(out _, out _, out _, out _, out var wx, out var wy);
            var skeletonTransform = skeletonRenderer.transform;
            if (transform.parent == skeletonTransform)
                transform.localPosition = new Vector3(wx, wy, transform.localPosition.z);
            else
            {
                var p = skeletonTransform.TransformPoint(new Vector3(wx, wy, 0f));
                transform.position = new Vector3(p.x, p.y, transform.position.z);
            }
            if (followLocalScale) transform.localScale = new Vector3(m_Bone.scaleX, m_Bone.scaleY, transform.localScale.z);
        }
    }

    /// <summary>
    /// An empty component here; spine-unity's SkeletonUtilityBone drives or follows a bone.
    /// </summary>
    public class SkeletonUtilityBone : MonoBehaviour { }

    public class SpineBone : PropertyAttribute { }

    public static class SkeletonExtensions
    {
        public static Vector3 GetWorldPosition(this Bone bone, Transform spineGameObjectTransform)
        {
            bone.World(out _, out _, out _, out _, out var wx, out var wy);
            return spineGameObjectTransform.TransformPoint(new Vector3(wx, wy, 0f));
        }

        public static void SetPosition(this Bone bone, Vector3 position)
        {
            bone.x = position.x;
            bone.y = position.y;
            bone.placeholder = false;
        }
    }
}
