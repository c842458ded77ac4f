/*
 * Behavior Designer action that plays a named Spine animation on a SkeletonAnimation, optionally
 * followed by a queue of further animations, and reports success when a non-looping animation
 * ends. OnStart finds the component and sets its time scale. The first OnUpdate that sees a live
 * AnimationState calls Play and then PlayQueue. Later updates return the status that OnEnd sets
 * from a Spine callback, while looping playback succeeds straight after the first play.
 */
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Spine.Unity;

namespace SeldaVan
{
    [TaskCategory("SCB/PlaySpineAnimation")]
    [TaskDescription("Play Spine Animation")]
    [TaskIcon("Assets/Spine_Runtime/spine-unity/Editor/GUI/icon-spine.png")]
    public class BDPlaySpineAnimation : Action
    {
        public SharedGameObject targetGameObject = null;
        public SharedString AnimName = null;
        public SharedBool Loop = null;
        public SharedFloat Speed = 1.0f;
        public List<SharedVariable> AnimNames = new List<SharedVariable>();
        public float AnimSpeed = 1f;

        private bool _isValid = true;
        private bool _played = false;
        private TaskStatus _ts;

        SkeletonAnimation spine;

        public override void OnStart()
        {
            _isValid = true;
            _played = false;
            var go = GetDefaultGameObject(targetGameObject.Value);
            _ts = TaskStatus.Running;
            // With no target set, the component is searched for in this object's children; with a
            // target, only the target itself is checked.
            spine = targetGameObject.Value == null
                ? gameObject.GetComponentInChildren<SkeletonAnimation>()
                : go.GetComponent<SkeletonAnimation>();
            if (spine == null)
            {
                _isValid = false;
                return;
            }
            // Play replaces this value with Speed.Value on the first update that plays.
            spine.timeScale = AnimSpeed;
        }

        /// <summary>
        /// Subscribed to both End and Complete, and removes itself from both, so whichever event
        /// fires first finishes the task and the other cannot fire it again.
        /// </summary>
        private void OnEnd(Spine.TrackEntry trackEntry)
        {
            _ts = TaskStatus.Success;

            spine.state.End -= OnEnd;
            spine.state.Complete -= OnEnd;
        }
        void Play()
        {
            spine.ClearState();
            spine.AnimationName = null;
            spine.loop = Loop.Value;
            spine.timeScale = Speed.Value;
            // An exception from the setter is logged with the animation and object names, and the
            // end handlers below are still registered.
            try
            {
                spine.AnimationName = AnimName.Value;
            }
            catch(System.Exception e)
            {
                Debug.LogError(e.Message + "\nfailed to play spine animation [" + AnimName.Value + "] on GameObject [" + spine.name + "]", spine);
            }
            // Only non-looping playback waits for an end event; looping playback never ends, and
            // OnUpdate returns Success for it directly.
            if (!spine.loop)
            {
                spine.state.End += OnEnd;
                spine.state.Complete += OnEnd;
            }
            // A zero-length update applies the new animation at once without advancing time.
            spine.Update(0f);  
        }
        void PlayQueue()
        {
            int i = 0;
            foreach(SharedString sv in AnimNames)
            {
                // The pre-increment makes only the last entry loop: with three names, i becomes 1,
                // 2, 3, and only the third equals Count.
                bool loop = ++i == AnimNames.Count;
                // Each entry is queued on track 0 with no delay, after the animation set by Play.
                spine.AnimationState.AddAnimation(0, sv.Value, loop, 0f);
            }
            
        }

        public override TaskStatus OnUpdate()
        {
            if (!_isValid)
            {
                return TaskStatus.Failure;
            }
            // Keeps running, without playing, until the component has an AnimationState.
            if(spine.AnimationState == null)
            {
                return TaskStatus.Running;
            }
            if (!_played)
            {
                Play();
                if(AnimNames.Count > 0)
                {
                    PlayQueue();
                }
                _played = true;
            }
            if (Loop.Value)
            {
                return TaskStatus.Success;
            }
            return _ts;
        }

        public override void OnReset()
        {
        }
    }
}
