/*
 * Two components whose SetAsEmpty switches a scene object to a still, non-interactive form.
 * ArmStand finds each child SkeletonAnimation whose animation or object name ends in an underscore
 * and a number, and jumps it to the last frame of animPrefix plus that number. It then removes the
 * children's behavior trees, unit controllers and hit handlers. Bonfire shows its smoke and
 * removes the child objects holding its UnitController and SkeletonAnimation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime;
using Spine.Unity;
using SeldaVan;

namespace LordeTo
{
    public class ArmStand : MonoBehaviour, ISerializedObject
    {
        [SerializeField]
        private string animPrefix = "start_0";
        
        /// <summary>
        /// Routines for skeletons that had no AnimationState yet; several are chained through
        /// CoRunBoth and started on the next OnEnable.
        /// </summary>
        IEnumerator pendingRoutine;
        void OnEnable()
        {
            if(pendingRoutine!=null)
                StartCoroutine(pendingRoutine);
            pendingRoutine = null;
        }
        
        public void SetAsEmpty()
        {
            var skelAnims = GetComponentsInChildren<SkeletonAnimation>(true);
            foreach (var s in skelAnims)
            {
                var name = s.AnimationName;
                if (string.IsNullOrEmpty(name))
                    name = s.name;
                    
                // Example: animation "idle_3" with the default prefix yields "start_03"; a name
                // with no underscore or a non-numeric tail is skipped.
                var pos = name.LastIndexOf('_');
                if (pos >= 0)
                {
                    int index;
                    if (int.TryParse(name.Substring(pos + 1), out index))
                    {
                        var anim = $"{animPrefix}{index}";
                        var routine = CoPlayDeadAnim(s, anim);
                        if(s.AnimationState!=null)
                            StartCoroutine(routine);
                        else
                            pendingRoutine = pendingRoutine == null ? routine : CoRunBoth(pendingRoutine, routine);
                        s.loop = false;
                    }
                }
            }
            
            var behaviorTrees = GetComponentsInChildren<BehaviorTree>(true);
            foreach (var ss in behaviorTrees)
                Destroy(ss);

            foreach (var unitController in GetComponentsInChildren<UnitController>(true))
                Destroy(unitController);
            
            foreach (var unitHit in GetComponentsInChildren<UnitHit>(true))
                Destroy(unitHit);
        }
        
        /// <summary>
        /// Starts first without waiting on it and finishes when second finishes, so two pending
        /// routines run side by side.
        /// </summary>
        private IEnumerator CoRunBoth(IEnumerator first, IEnumerator second)
        {
            StartCoroutine(first);
            yield return StartCoroutine(second);
        }

        /// <summary>
        /// Waits until the skeleton has an AnimationState, plus one more frame, then sets the
        /// animation without looping and moves its track time to the end, so the final pose shows
        /// at once.
        /// </summary>
        IEnumerator CoPlayDeadAnim(SkeletonAnimation s, string anim)
        {
            while (s.AnimationState == null)
            {
                yield return null;
            }
        
            yield return null;

            var t = s.AnimationState.SetAnimation(0, anim, false);
            t.TrackTime = t.Animation.Duration;
        }
    }

    public class Bonfire : MonoBehaviour, ISerializedObject
    {
        [SerializeField]
        private ParticleSystem smoke;
        public void SetAsEmpty()
        {
            if (smoke)
                smoke.gameObject.SetActive(true);

            var ctrl = GetComponentInChildren<UnitController>();
            if (ctrl)
                Destroy(ctrl.gameObject);

            var anim = GetComponentInChildren<SkeletonAnimation>();
            if (anim)
                Destroy(anim.gameObject);
        }
    }
}
