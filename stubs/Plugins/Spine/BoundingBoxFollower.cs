// Stand-in for spine-unity's BoundingBoxFollower: the collider of a slot's bounding-box attachment, on the follower's
// object. Each animation that starts on the skeleton shows its own box, so the collider is armed anew: what it
// touches is entered again (an attack's hit box meets a target once an attack).
using UnityEngine;

namespace Spine.Unity
{
    public class BoundingBoxFollower : MonoBehaviour
    {
        public SkeletonRenderer skeletonRenderer;

        void Start()
        {
            var skeleton = (skeletonRenderer ? skeletonRenderer : GetComponentInParent<SkeletonRenderer>()) as SkeletonAnimation;
            skeleton.AnimationState.Start += entry =>
            {
                foreach (var box in GetComponents<Collider2D>())
                {
                    box.enabled = false;
                    box.enabled = true;
                }
            };
        }
    }
}
