/*
 * Condition that succeeds while the Player's UnitController has "faildown" as its active
 * category's current action, and fails otherwise or when no controller was found.
 */
using UnityEngine;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Mivador;
using SCBInput;

namespace SeldaVan
{
    [TaskCategory("SCB/Player")]
    public class IsPlayerBeatenDown : Conditional
    {
        public SharedGameObject Player;

        UnitController player;
        public override void OnStart()
        {
            if(Player.Value)
            {
                // The controller is looked up once per start, so a Player assigned later is only
                // seen when the task starts again.
                player = Player.Value.GetComponent<UnitController>();
            }
        }
        
        public override TaskStatus OnUpdate()
        {
            if (player && player.ActionMgr.ActiveActionCategory.CurAction.Equals("faildown"))
            {
                return TaskStatus.Success;
            }
            return TaskStatus.Failure;
        }
    }
}
