/*
 * Moves the triggering unit, or the task's own object when that is null, toward another unit's
 * position plus Offset at about Speed units per second, optionally keeping its own x or y. The
 * task keeps running, even after arrival, until the time accumulated since OnStart passes
 * MaxDuration, and then succeeds.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace SeldaVan
{
    [TaskCategory("SCB/Unit")]
    [TaskDescription("该单位以指定速度跟随另一个单位")]
    public class BDUnitFollowPosition : Action
    {
        [Tooltip("triggeringUnit 跟随 TargetUnit")]
        public SharedGameObject TriggeringUnit;

        public SharedGameObject TargetUnit;

        [Tooltip("跟随速度")]
        public SharedFloat Speed;

        [Tooltip("跟随时间， 时间到，动作结束")]
        public SharedFloat MaxDuration;

        public bool LockX = false;

        public bool LockY = false;

        public SharedVector3 Offset;

        /// <summary>
        /// Seconds elapsed since OnStart. It is reset there so that each run of the task gets its
        /// full MaxDuration.
        /// </summary>
        private float _duration;

        public override void OnStart()
        {
            _duration = 0;
        }

        public override TaskStatus OnUpdate()
        {
            var retValue = TaskStatus.Running;
            var gameObj = GetDefaultGameObject(TriggeringUnit.Value);
            var targetPosition = TargetUnit.Value.transform.position + Offset.Value;
            if (LockX) targetPosition.x = gameObj.transform.position.x;
            if (LockY) targetPosition.y = gameObj.transform.position.y;
            // The distance uses only x and y, although the Lerp below also moves z.
            var distance = Vector2.Distance(gameObj.transform.position, targetPosition);
            var speed = Speed.Value;
            if (speed > 0)
            {
                // t = deltaTime / (distance / speed) moves the unit speed * deltaTime units per
                // frame. For example, distance 4, speed 2 and deltaTime 0.5 give t 0.25, which is
                // one unit. Zero distance uses t 1. A speed of zero or less skips movement, but
                // the time still counts.
                var time = distance / speed;
                gameObj.transform.position = Vector3.Lerp(gameObj.transform.position, targetPosition,
                    (time > 0 ? Time.deltaTime / time : 1));
            }

            _duration += Time.deltaTime;
            if (_duration > MaxDuration.Value)
            {
                retValue = TaskStatus.Success;
            }

            return retValue;
        }
    }
}
