/*
 * Condition that succeeds while this object's PlayerPushController reports IsPushing, and fails
 * otherwise.
 */
using UnityEngine;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Mivador;
using SCBInput;

namespace SeldaVan
{
    [TaskCategory("SCB/Player")]
    public class IsPlayerPushing : Conditional
    {
        PlayerPushController uc;
        public override void OnStart()
        {
            // The controller is fetched from this object each time the task starts.
            uc = GetComponent<PlayerPushController>();
        }
        
        public override TaskStatus OnUpdate()
        {
            if (!uc.IsPushing)
            {
                return TaskStatus.Failure;
            }
            return TaskStatus.Success;
        }
    }
}
