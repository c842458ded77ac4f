/*
 * Moves a unit in a straight line at constant speed to an edge of a screen rectangle, using an
 * SCBEase whose callbacks write the unit's position. OnStart builds the ease, picks the target and
 * starts it. OnUpdate returns Running until the ease reports that it is finished. The rectangle's
 * x and y are treated as its center, so each edge lies half a width or half a height away.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using SCB;
using UnityEngine;

namespace SeldaVan
{
    [TaskCategory("SCB/Unit")]
    [TaskDescription("移动到屏幕边缘")]
    public class BDUnitMoveToScreenEdge : Action
    {
        public enum BDUnitMoveToScreenEdgeEnum
        {
            LEFT,
            RIGHT,
            NEAREST_EDGE,
            TOP,
            DOWN
        }

        public SharedGameObject TriggeringUnit;
        public SharedGameObject TargetUnit;
        public SharedFloat Speed;
        public Rect ScreenRect;
        public BDUnitMoveToScreenEdgeEnum Edge;
        SCBEase<Vector3> _ease = new SCBEase<Vector3>();

        public override void OnStart()
        {
            // A new ease on each start keeps the delegates from earlier runs from piling up on one
            // instance.
            _ease = new SCBEase<Vector3>();
            var go = GetDefaultGameObject(TriggeringUnit.Value);
            _ease.OnEasing += delegate(float percent)
            {
                go.transform.position =
                    Vector3.Lerp(_ease.StartValue, _ease.TargetValue, percent);
                return;
            };
            _ease.OnFinish += delegate()
            {
                // Snaps exactly onto the target when the ease ends.
                go.transform.position = _ease.TargetValue;
                return;
            };
            _ease.StartValue = go.transform.position;
            switch (Edge)
            {
                case BDUnitMoveToScreenEdgeEnum.LEFT:
                {
                    // The target copies TargetUnit's position and replaces only one coordinate, so
                    // the unit heads to TargetUnit's row or column at the edge. With ScreenRect x
                    // 0 and width 20, LEFT gives x -10.
                    var pos = TargetUnit.Value.transform.position;
                    pos.x = ScreenRect.x - ScreenRect.width / 2;
                    _ease.TargetValue = pos;
                    break;
                }
                case BDUnitMoveToScreenEdgeEnum.RIGHT:
                {
                    var pos = TargetUnit.Value.transform.position;
                    pos.x = ScreenRect.x + ScreenRect.width / 2;
                    _ease.TargetValue = pos;
                    break;
                }

                case BDUnitMoveToScreenEdgeEnum.TOP:
                {
                    var pos = TargetUnit.Value.transform.position;
                    pos.y = ScreenRect.y + ScreenRect.height / 2;
                    _ease.TargetValue = pos;
                    break;
                }
                case BDUnitMoveToScreenEdgeEnum.DOWN:
                {
                    var pos = TargetUnit.Value.transform.position;
                    pos.y = ScreenRect.y - ScreenRect.height / 2;
                    _ease.TargetValue = pos;
                    break;
                }

                case BDUnitMoveToScreenEdgeEnum.NEAREST_EDGE:
                {
                    var pos = TargetUnit.Value.transform.position;
                    // A unit right of the center goes to the right edge, and one at or left of the
                    // center goes to the left edge.
                    pos.x = go.transform.position.x > ScreenRect.x
                        ? ScreenRect.x + ScreenRect.width / 2
                        : ScreenRect.x - ScreenRect.width / 2;
                    _ease.TargetValue = pos;
                    break;
                }
            }

            // Distance is measured in the XY plane only. Duration is distance over speed, so 6
            // units at speed 3 takes 2 seconds.
            var dis = Vector2.Distance(_ease.StartValue, _ease.TargetValue);
            // With zero distance or a non-positive speed, no easing is started.
            if (dis > 0 && Speed.Value > 0)
            {
                _ease.StartEasing(dis / Speed.Value, SCBEase.EaseType.linear, null
                );
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (!_ease.IsFinished)
            {
                return TaskStatus.Running;
            }

            return TaskStatus.Success;
        }
    }
}
