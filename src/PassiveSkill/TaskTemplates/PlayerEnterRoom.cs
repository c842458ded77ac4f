/*
 * Waits for a LOCK_ROOM_DOOR message whose room category w equals Category and whose l is true,
 * meaning the door of such a room has locked, and then returns Success.
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using ProceduralDungeon;
using Mivador;

namespace PassiveSkill
{
    [TaskCategory("SCB/Passive Skill")]
    [TaskDescription("房间门是否开/关")]
    public class PlayerEnterRoom : BaseConditional
    {
        public RoomCategory Category;

        [OnMessage("LOCK_ROOM_DOOR")]
        void OnMessage(object w, object l)
        {
            // Category.Equals(w) compares the enum with the boxed sender, so w must be a
            // RoomCategory with the same value.
            if(Category.Equals(w) && l.Equals(true))
            {
                triggered = true;
            }
        }

        bool triggered;

        public override void OnStart()
        {
            base.OnStart();

            triggered = false;
        }

        public override TaskStatus OnUpdate()
        {
            if(!triggered)
            {
                return TaskStatus.Running;
            }
            return TaskStatus.Success;
        }
    }
}
