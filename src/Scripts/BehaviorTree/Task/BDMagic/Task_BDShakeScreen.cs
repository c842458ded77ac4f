/*
 * Shakes a camera by jittering its local position around its starting point, with a jitter
 * strength that shrinks linearly each frame. OnStart finds the camera (the main camera by
 * default), copies duration and strength into private counters and records the starting local
 * position. OnUpdate offsets the camera randomly while time remains, counts the timer down, and
 * restores the recorded position before it returns Success.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

namespace SeldaVan
{
    /// <summary>
    /// 震屏的task
    /// </summary>
    /// <remarks>
    /// 用于BD行为树
    /// <para> __Inputs__ </para>
    /// <para>	摄像机(camera)	:ShakeCamera	</para>
    /// <para>震屏持续时间（float) :Duration</para>
    /// <para>原始震屏强度（float) :ShakeAmount</para>
    /// <para>震屏强度递减因子（float) :DecreaseFactor</para>
    /// 默认为MainCamera
    /// </remarks>
    [TaskCategory("SCB/SpecialEffect"), TaskDescription("震屏")]
    public class BDShakeScreen : Action
    {
        [Tooltip("目标摄像机")]
        public SharedGameObject ShakeCamera;

        /// <summary>震屏时长</summary>
        [Tooltip("震屏时长")]
        public SharedFloat Duration;

        /// <summary>震屏强度</summary>
        public SharedFloat ShakeAmount;

        /// <summary>递减因子</summary>
        public SharedFloat DecreaseFactor;

        /// <summary> 原始摄像机位置 </summary>
        private Vector3 originalPos;

        /// <summary>计时器</summary>
        private float _shakeDuration;
        private GameObject _shakeCamera;
        private float _shakeAmount;
        /// <summary>
        /// 行为树生效时调用
        /// </summary>
        public override void OnStart()
        {
            this._shakeDuration = Duration.Value;
            _shakeCamera = ShakeCamera.Value;
            _shakeAmount = ShakeAmount.Value;
            if (_shakeCamera == null && Camera.main != null)
            {
                _shakeCamera = Camera.main.gameObject;
            }   
            
            // The original position is taken once here, so every jitter is relative to the same
            // point and the final restore returns exactly to it.
            if (_shakeCamera != null)
            {
                originalPos = _shakeCamera.transform.localPosition;
            }
        }

        /// <summary>
        /// 行为树循环执行时被调用的方法
        /// </summary>
        /// 
        public override TaskStatus OnUpdate()
        {
            if (!gameObject)
            {
                return TaskStatus.Failure;
            }

            if (this._shakeDuration > 0)
            {
               Vector3 pos = Random.insideUnitSphere * _shakeAmount;
               // Zeroing z keeps the offset in the screen plane, so the camera's local depth stays
               // at its recorded value.
               pos.z = 0;
               _shakeCamera.transform.localPosition = originalPos + pos;
               // Strength drops by DecreaseFactor per second and never goes below zero; for
               // example, 0.5 with factor 1 and a 0.02 s frame becomes 0.48.
               _shakeAmount = Mathf.Max(0,_shakeAmount - Time.deltaTime * DecreaseFactor.Value);
            }
            else
            {
                this._shakeDuration = 0;
                _shakeCamera.transform.localPosition = originalPos;
            }


            // The timer drops after the frame's offset is applied, so with a Duration of 0 the
            // first update takes the else branch, restores the position and returns Success.
            this._shakeDuration -= Time.deltaTime;
            if (_shakeDuration <= 0)
            {
                _shakeCamera.transform.localPosition = originalPos;
                return TaskStatus.Success;
            }
            return TaskStatus.Running;
        }
    }
}
