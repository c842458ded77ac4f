/*
 * Input condition that tests one button in the state chosen by BtnStatus: down, up or held.
 * Without WaitUntil it answers Failure at once when the state is absent. With WaitUntil it keeps
 * Running until the state appears, or until Timeout elapses, when it returns TimeoutResult.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using SCBInput;


namespace SeldaVan
{
    [TaskCategory("SCB/Input")]
    [TaskDescription("Returns success when the specified button is pressed.")]
    public class BDConditoinCheckInput : Conditional 
    {
        [BehaviorDesigner.Runtime.Tasks.Tooltip("The name of the button")]
        public SharedString buttonName;
        /// <summary>
        /// Forwarded with the button name to every InputMgr query made in OnUpdate.
        /// </summary>
        public SharedFloat BtnCacheDuration;
        //wait until btn press being checked
        public bool WaitUntil;
        public float Timeout;
        public TaskStatus TimeoutResult;
        public bool ClearPreCache;
        private float _timer;

        public enum BtnStatusEnum
        {
            DOWN,
            UP,
            HOLD,
        }
        public BtnStatusEnum BtnStatus;

        public override void OnStart()
        {
            // The timer restarts on every task start, so Timeout counts from this start.
            _timer = 0;
            if (ClearPreCache)
            {
                // Clears only the cached state that BtnStatus will later query, leaving the other
                // states of the button as they are.
                switch (BtnStatus)
                {
                    case BtnStatusEnum.DOWN:
                        InputMgr.shared.ClearButtonDown(buttonName.Value);
                        break;
                    case BtnStatusEnum.UP:
                        InputMgr.shared.ClearButtonUp(buttonName.Value);
                        break;
                    case BtnStatusEnum.HOLD:
                        InputMgr.shared.ClearButton(buttonName.Value);
                        break;
                }
            }
        }

        public override TaskStatus OnUpdate()
        {
            TaskStatus ret = WaitUntil  ? TaskStatus.Running : TaskStatus.Failure;
            _timer += Time.deltaTime;
            // Timeout applies only with WaitUntil and a positive value, and it is checked before
            // the button, so a press on the timeout frame still yields TimeoutResult; for example,
            // Timeout 2 at 0.02 s per frame fires on frame 100.
            if (WaitUntil && Timeout > 0f && _timer >= Timeout)
                return TimeoutResult;

            switch (BtnStatus)
            {
                case BtnStatusEnum.DOWN:
                    return InputMgr.shared.GetButtonDown(buttonName.Value, BtnCacheDuration.Value) ? TaskStatus.Success : ret;
                case BtnStatusEnum.UP:
                    return InputMgr.shared.GetButtonUp(buttonName.Value, BtnCacheDuration.Value) ? TaskStatus.Success : ret;
                case BtnStatusEnum.HOLD:
                    return InputMgr.shared.GetButton(buttonName.Value, BtnCacheDuration.Value) ? TaskStatus.Success : ret;
            }

            return ret;
        }

        // Reset the public variables
        public override void OnReset()
        {
            buttonName = "J";
        }
    }
}
