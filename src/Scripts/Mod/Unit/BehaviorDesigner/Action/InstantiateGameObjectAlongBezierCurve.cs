/*
 * Places copies of a prefab one at a time along a circular arc between two points, as a Behavior
 * Designer action. OnStart works out the arc centre, radius and angular step from the shared
 * inputs, then starts CoCreate on a shared coroutine runner. CoCreate spawns one object per step
 * and sets _ret to Success when done. Until then OnUpdate reports Running, or Failure if OnStart
 * threw.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Mivador;
using SCBUtility;
using System.Collections;
using UnityEngine;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace SeldaVan
{
    [TaskCategory("SCB/Action")]
    [TaskDescription("沿着曲线创建 Prefab")]
    [TaskIcon("{SkinColor}SendMsg2AI.png")]
    public class BDInstantiateGameObjectAlongBezierCurve : Action
    {
        [Tooltip("预制体对象")] 
        public SharedGameObject Prefab;

        [Tooltip("时间间隔，即每隔多长时间创建一个预制体，单位秒")]
        public SharedFloat InstantiateInterval;

        [Tooltip("距离间隔，控制疏密程度")]
        public SharedFloat Space;

        [Tooltip("起点坐标")]
        public SharedVector3 StartPoint;

        [Tooltip("终点坐标")]
        public SharedVector3 EndPoint;

        [Tooltip("控制点坐标")]
        public SharedVector3 ControlPoint;

        private bool valid;
        private TaskStatus _ret;

        public override void OnStart()
        {
            valid = false;
            _ret = TaskStatus.Running;
            try
            {
                // The sign of ControlPoint.x flips the perpendicular, which chooses the side of
                // the chord the centre lies on.
                var forwardDir = (EndPoint.Value - StartPoint.Value).normalized * Mathf.Sign(ControlPoint.Value.x);
                var axis = new Vector3(forwardDir.y, -forwardDir.x, forwardDir.z);
                var length = Mathf.Max(0.1f, Mathf.Abs(ControlPoint.Value.x));
                // The centre sits off the chord midpoint by chord length divided by the size of
                // ControlPoint.x. For example, a chord of 10 and x of 2 gives an offset of 5.
                var center = (EndPoint.Value + StartPoint.Value) / 2 +
                             axis.normalized * (EndPoint.Value - StartPoint.Value).magnitude * 1f / length;

                var angle = MathUtility.AngleBetween(StartPoint.Value - center, EndPoint.Value - center);
                var r = (StartPoint.Value - center).magnitude;
                // Arc length divided by Space, truncated, with the angle taken as degrees: r 5,
                // angle 90 and Space 1 give 7.85, so count is 7.
                int count = (int) (Mathf.Abs(Mathf.PI * r * angle / 180) / Space.Value);
                var step = angle / Mathf.Max(1, count);
                CoroutineUtil.shared.StartCoroutine(CoCreate(center, step, count));
                valid = true;
            }
            catch // input not valid
            {
            }
        }

        private IEnumerator CoCreate(Vector3 center, float stepAngle, int count)
        {
            // Three extra steps and a floor of six: count 7 becomes 10 placements, at step angles
            // 1 to 10, so spawning carries on past the computed angle.
            count = Mathf.Max(6, count+3);
            for (var i = 1; i <= count; i++)
            {
                var pos = Quaternion.Euler(new Vector3(0f, 0f, stepAngle * i)) * (StartPoint.Value - center) + center;
                var obj = GameObject.Instantiate(Prefab.Value);
                obj.transform.position = pos;
                yield return new WaitForSeconds(InstantiateInterval.Value);
            }

            _ret = TaskStatus.Success;
        }

        public override TaskStatus OnUpdate()
        {
            if (!valid) return TaskStatus.Failure;
            return _ret;
        }
    }
}
