/*
 * Waits for a PLAYER_PICKUP message, records whether the picked-up object is a weapon, and then
 * returns Success.
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using NorviLor;
using Mivador;

namespace PassiveSkill
{
    [TaskCategory("SCB/Passive Skill")]
    [TaskDescription("玩家拾取武器或道具")]
    public class OnPickupWeaponOrItem : BaseConditional
    {
        [SharedRequired]
        public SharedBool IsWeapon;

        [OnMessage("PLAYER_PICKUP")]
        void OnMessage(object w, object l)
        {
            triggered = true;
            // Any w that does not implement IWeapon, including null, sets IsWeapon to false, so
            // items and weapons share one trigger.
            IsWeapon.Value = w is IWeapon;
        }

        bool triggered;

        public override void OnStart()
        {
            base.OnStart();

            triggered = false;
        }

        public override TaskStatus OnUpdate()
        {
            if (!triggered)
            {
                return TaskStatus.Running;
            }
            return TaskStatus.Success;
        }
    }
}
