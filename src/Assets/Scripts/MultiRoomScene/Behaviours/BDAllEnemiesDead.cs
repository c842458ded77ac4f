/*
 * Behavior Designer room tasks: a condition that waits until a room's enemies are dead, plus
 * actions for doors, of which only the unlock action does anything.
 */
using System.Linq;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace LordeTo
{
    [TaskCategory("SCB/Room")]
    public class BDAllEnemiesDead : Conditional
    {
        public SharedGameObject Root;

        public override TaskStatus OnUpdate()
        {
            // Falls back to the task's own object when Root is unset.
            GameObject go = GetDefaultGameObject(Root.Value);
            // Running while any living, non-"neutral" unit on the EnemyUnit layer remains under
            // the root, inactive ones included; Success otherwise, also when there are no units at
            // all.
            return go.GetComponentsInChildren<SeldaVan.UnitController>(true)
                .Where(m => m.Alive && !m.SpecialProperties.Contains("neutral") &&
                            m.gameObject.layer == LayerMask.NameToLayer("EnemyUnit")).Any()
                ? TaskStatus.Running
                : TaskStatus.Success;
        }
    }

    [TaskCategory("SCB/Room")]
    public class BDLockDoor : Action
    {
    }

    [TaskCategory("SCB/Room")]
    public class BDUnlockDoor : Action
    {
        public override void OnStart()
        {
            // Unlocks the doors of the Room found in the owner's parents; with no Room it does
            // nothing.
            Owner.GetComponentInParent<Room>()?.UnlockDoors();
        }
    }
}
