/*
 * Animates a camera's orthographic size from its current value to TargetSize over Duration
 * seconds. OnStart finds the camera, using the main camera when none is given, and gives SCBEase a
 * linear easing. SCBEase's step callback writes the interpolated size, and its finish callback
 * sets the exact target. OnUpdate only counts down its own timer, copied from Duration, and
 * returns Success when that timer reaches zero, so the task's status follows this timer and not
 * the easing.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using SCB;
using UnityEngine;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace SeldaVan
{
    /// <summary>
    /// 控制某一相机可视范围的task
    /// </summary>
    /// <remarks>
    /// 用于BD行为树
    /// 调整摄像机可视范围
    /// <para> __Inputs__ </para>
    /// <para>	摄像机(camera)	:TargetCamera	</para>
    /// <para>时间（float) :Duration</para>
    /// <para>大小（float) :TargetSize</para>
    /// 默认为MainCamera
    /// </remarks>

    [TaskCategory("SCB/SpecialEffect"), TaskDescription("调整摄像机可视范围")]
    public class BDCameraSize : Action
    {
        [Tooltip("目标摄像机")]
        public SharedGameObject TargetCamera;

        /// <summary>时长</summary>
        [Tooltip("时长")]
        public SharedFloat Duration;

        /// <summary>摄像机最终可是范围</summary>
        [Tooltip("摄像机最终可是范围")]
        public SharedFloat TargetSize;
        /// <summary>计时器</summary>
        private float _Duration;

        private GameObject _targetCamera;
        /// <summary>
        /// 行为树生效时调用
        /// </summary>
        public override void OnStart()
        {

            // The countdown is a private copy, so the shared Duration variable is never changed; a
            // Duration of zero or less makes the first OnUpdate return Success.
            this._Duration = Duration.Value;
            _targetCamera = TargetCamera.Value;

            if (_targetCamera == null && Camera.main != null)
            {
                _targetCamera = Camera.main.gameObject;
            }

            SCBEase scbEase = new SCBEase();
            Camera camera = _targetCamera.GetComponent<Camera>();
            // 当前的视野范围  作为动画参数（起始值）
            float startSize = camera.orthographicSize;

            // TargetSize.Value is read inside each callback, so a change to the shared variable
            // during the animation takes effect; Mathf.Lerp clamps percent to 0..1, and a start of
            // 5 with a target of 3 gives 4 at percent 0.5.
            scbEase.OnEasing += (float percent) =>
            {
                // 执行动画
                camera.orthographicSize = Mathf.Lerp(startSize, TargetSize.Value, percent);
            };
            scbEase.OnFinish += () =>
            {
                // 动画结束执行此代码块
                camera.orthographicSize = TargetSize.Value;
            };
            // 开始动画
            scbEase.StartEasing(Duration.Value, SCBEase.EaseType.linear);
        }

        /// <summary>
        /// 行为树循环执行时被调用的方法
        /// </summary>
        /// 
        public override TaskStatus OnUpdate()
        {
            if (this._Duration > 0)
            {
                this._Duration -= Time.deltaTime;
            }
            if (_Duration <= 0)
            {
                return TaskStatus.Success;
            }
            return TaskStatus.Running;
        }
    }
}
