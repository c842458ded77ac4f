/*
 * Detects a roll that grazes an enemy. PLAYER_RUBBING messages from this unit set a flag that
 * OnUpdate consumes, and BeginRoll messages from this unit reset the per-roll counter. With
 * PerAttack off, only the first graze of each roll succeeds.
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using Mivador;

namespace PassiveSkill
{
    [TaskCategory("SCB/Passive Skill")]
    [TaskDescription("擦身判定：必须有两个条件，玩家翻滚并碰到敌人的伤害碰撞体")]
    public class IsPlayerRubbing : BaseConditional
    {
        /// <summary>
        /// 每招输出？
        /// </summary>
        public SharedBool PerAttack;

        /// <summary>
        /// count is not reset in OnStart, so the per-roll limit carries over task restarts until
        /// the next BeginRoll.
        /// </summary>
        private int count;
        private bool rubbing;

        public override void OnStart()
        {
            base.OnStart();

            rubbing = false;
        }

        public override TaskStatus OnUpdate()
        {
            // The result stays Failure only for a later graze in the same roll when PerAttack is
            // off.
            TaskStatus re = TaskStatus.Failure;

            if (!rubbing)
            {
                re = TaskStatus.Running;
            }
            else
            {
                if (PerAttack.Value)
                {
                    re = TaskStatus.Success;
                }
                else if (count == 0)
                {
                    count++;

                    re = TaskStatus.Success;
                }
            }

            // The flag is cleared after every update, so one message yields at most one Success.
            rubbing = false;
            return re;
        }

        [OnMessage("BeginRoll")]
        void BeginRoll(object w, object l)
        {
            if (!IsMessageFromSelf(w))
            {
                return;
            }

            count = 0;
        }

        [OnMessage("PLAYER_RUBBING")]
        void Rub(object w, object l)
        {
            if (!IsMessageFromSelf(w))
            {
                return;
            }

            rubbing = true;
        }
    }
}
