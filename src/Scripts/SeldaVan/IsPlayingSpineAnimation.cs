/*
 * Succeeds while the first SkeletonAnimation in the target's hierarchy has an AnimationName equal
 * to the given name, and fails otherwise, including when no component was found.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Mivador;
using Spine.Unity;

namespace SeldaVan
{
    public class IsPlayingSpineAnimation : Action
    {
        public SharedGameObject target;
        public SharedString name;
        SkeletonAnimation anim;
        public override void OnStart()
        {
            var go = GetDefaultGameObject(target.Value);
            if(go)
            {
                anim = go.GetComponentInChildren<SkeletonAnimation>();
            }
        }

        public override TaskStatus OnUpdate()
        {
            // string.Equals is an ordinal, case-sensitive match.
            if(anim && anim.AnimationName.Equals(name.Value))
            {
                return TaskStatus.Success;
            }
            return TaskStatus.Failure;
        }
    }
}
