/*
 * Behavior Designer condition that grants a roll only when every check passes: rolls not globally
 * disabled, the minimap input not active, the post-hit invincibility window over, the Rigidbody2D
 * simulated, at least one roll charge left and the Spine animation not frozen.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Rewired;
using SCBInput;
using NorviLor;

namespace SeldaVan
{
    [TaskCategory("SCB/Player")]
    [TaskDescription("determine whether player can do roll action")]

    public class BDPlayerCanRoll : Conditional
    {
        public SharedFloat HitTime;

        private PlayerHit playerHit;

        public override void OnAwake()
        {
            playerHit = gameObject.GetComponentInChildren<PlayerHit>();
        }

        public override TaskStatus OnUpdate()
        {
            if (PlayerRollController.Disabled)
            {
                return TaskStatus.Failure;
            }

            if (Mivador.Singleton<InputMgr>.shared.MiniMap)
            {
                return TaskStatus.Failure;
            }

            // Example: HitTime 10.0 with an InvincibleDuration of 1.5 keeps rolls blocked until
            // Time.time reaches 11.5; without a PlayerHit child this window is skipped.
            if (playerHit && Time.time - HitTime.Value < playerHit.InvincibleDuration)
            {
                return TaskStatus.Failure;
            }

            Rigidbody2D rb = GetComponent<Rigidbody2D>();
            if (rb && !rb.simulated)
            {
                return TaskStatus.Failure;
            }

            var prc = GetComponent<PlayerRollController>();
            if (prc == null || prc.CurRollCount < 1)
            {
                return TaskStatus.Failure;
            }

            var unit = GetComponent<UnitController>();
            // A missing UnitController, action manager or animation skips this check rather than
            // failing it.
            if (unit != null && unit.ActionMgr != null && unit.ActionMgr.SpineAnim != null &&
            Mathf.Approximately(unit.ActionMgr.SpineAnim.timeScale, 0f))
            {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }
    }
}
