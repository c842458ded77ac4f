/*
 * Sends a SYS_SET_BOSS message through the shared message center in OnStart, carrying the Boss
 * object or, when none is set, this task's own object, and succeeds on its first update.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Mivador;

namespace SeldaVan
{
    public class BDSetBoss : Action
    {
        public SharedGameObject Boss;
        
        public override void OnStart()
        {
            MessageCenter.shared.SendMessage("SYS_SET_BOSS", GetDefaultGameObject(Boss.Value), null);
        }

        public override TaskStatus OnUpdate()
        {
            return TaskStatus.Success;
        }
    }
}
