/*
 * Moves a unit along an arched spline toward a target point while playing a loop animation scaled
 * to the travel time, then plays an end animation on landing. OnStart computes a clamped landing
 * point, starts a LeanTween spline move and registers Landed as its completion. Landed sets the
 * final status, failing if the unit ends on water or a cliff. OnUpdate pauses the tween while the
 * unit's Spine time scale is zero and returns that status, and OnEnd cancels a tween that has not
 * landed.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Spine.Unity;
using Spine;

namespace SeldaVan
{
    public class RushAt : Action
    {
        public SharedGameObject Unit;
        public SharedVector3 Target;
        public SharedFloat ExtraDistance = 0;
        public SharedFloat MaxDistance = 0;
        public SharedFloat Duration = 1f;
        public SharedFloat Height = 0.5f;
        public SharedFloat PredefinedLoopAnimTime = 0.667f;
        public SharedString StartAnim;
        public SharedString LoopAnim;
        public SharedString EndAnim;
        public LeanTweenType ease = LeanTweenType.easeInOutQuad;

        UnitController _us;
        SkeletonAnimation spine;
        LTDescr tween;
        TaskStatus status;
        bool _bFinish;

        public override void OnStart()
        {
            _bFinish = false;
            GameObject go = GetDefaultGameObject(Unit.Value);
            if(go)
            {
                _us = (go== null) ? GetComponent<UnitController>() : go.GetComponentInChildren<UnitController>();
                Vector3 p2 = Target.Value;
                if(AstarPath.active)
                {
                    // When an A* pathfinding instance is active, the target is snapped to the
                    // nearest graph node position.
                    p2 = AstarPath.active.GetNearest(p2).position;
                }
                Vector3 p1 = go.transform.position;
                Vector3 vp = p2 - p1;
                // Example: target 1.5 away, ExtraDistance 1, MaxDistance 0 gives max 2 and dis =
                // min(2.5, 2) = 2, so the rush stops 2 units out.
                float max = MaxDistance.Value > 0 ? MaxDistance.Value : 2f;
                float dis = Mathf.Min(vp.magnitude + ExtraDistance.Value, max);
                Vector3 p3 = p1 + vp.normalized * dis;
                // The repeated first and last points act as the spline's end control points, so
                // the curve runs from p1 to p3 through the midpoint raised by Height.
                Vector3[] path = { p1, p1, Vector3.Lerp(p1, p3, 0.5f) + Vector3.up * Height.Value, p3, p3 };
                
                // Scales the loop animation to fit the flight: 0.667 / 1 second plays it at about
                // 0.667, and 0.667 / 0.5 seconds at about 1.33.
                float timeScale = PredefinedLoopAnimTime.Value / Duration.Value;
                
                if (_us && _us.ActionMgr && _us.ActionMgr.ActiveActionCategory != null)
                {
                    _us.ActionMgr.ActiveActionCategory.TimeScale = timeScale;
                    _us.ActionMgr.ActiveActionCategory.DoAction(LoopAnim.Value, _us.Orientation, false);
                }
                tween = LeanTween.moveSpline(go, path, Duration.Value);
                tween.setEase(ease);
                tween.setOnComplete(Landed);
                status = TaskStatus.Running;
            }
        }

        void Jump(TrackEntry track)
        {
            tween.resume();
            track.Complete -= Jump;
            spine.state.SetAnimation(0, LoopAnim.Value, false);
            track.TimeScale = PredefinedLoopAnimTime.Value / Duration.Value;
            _us.CheckWaterOrCliff();
        }

        void Landed()
        {
            _bFinish = true;
            // Clearing the callback keeps Landed from running a second time for the same tween.
            tween.optional.onComplete = null;
            if (_us != null)
            {
                // Landing on water or a cliff ends the task with Failure and skips the end
                // animation.
                if (_us.CheckWaterOrCliff())
                {
                    status = TaskStatus.Failure;
                    return;
                }
                if (_us.ActionMgr.ActiveActionCategory != null)
                {
                    _us.ActionMgr.ActiveActionCategory.TimeScale = 1f;
                    _us.ActionMgr.ActiveActionCategory.DoAction(EndAnim.Value, _us.Orientation, false);
                }
            }
            status = TaskStatus.Success;
        }

        public override void OnEnd()
        {
            // Only a tween that has not landed is cancelled, so an interrupted task stops the unit
            // where it is.
            if(tween != null && !_bFinish)
            {
                LeanTween.cancel(tween.id);
            }
            base.OnEnd();
        }

        public override TaskStatus OnUpdate()
        {
            if (tween == null)
            {
                // The tween is null when OnStart found no object to move.
                return TaskStatus.Failure;
            }
            if (_us != null && _us.ActionMgr != null && _us.ActionMgr.SpineAnim != null)
            {
                // Pauses the move while the unit's animation is frozen at time scale zero, so
                // position and animation stay in step.
                if (Mathf.Approximately(_us.ActionMgr.SpineAnim.timeScale, 0f))
                    tween.pause();
                else
                    tween.resume();
            }
            return status;
        }
    }
}
