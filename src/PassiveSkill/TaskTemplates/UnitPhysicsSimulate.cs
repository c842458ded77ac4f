/*
 * Sets the simulated flag of the unit's Body to the shared simulate value each time the task
 * starts.
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using SeldaVan;

namespace PassiveSkill
{
    public class UnitPhysicsSimulate : BaseAction
    {
        //开启/关闭单位上的物理模拟
        public SharedBool simulate;

        public override void OnStart()
        {
            base.OnStart();
            uc.Body.simulated = simulate.Value;
        }
    }
}
