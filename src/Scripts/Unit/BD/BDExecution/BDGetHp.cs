/*
 * Action that copies a unit's CurrentHP into the shared HP variable, and fails when no
 * UnitController is found.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Mivador;
using SeldaVan;

namespace SeldaVan
{
    public class BDGetHp : BehaviorDesigner.Runtime.Tasks.Action {
        public SharedGameObject Target;
        public SharedInt HP;
        UnitController unit;

        public override void OnStart()
        {
            var go = GetDefaultGameObject(Target.Value);
            // GetComponentInParent searches the target and then its parents, so a child object of
            // a unit still resolves to that unit.
            unit = go.GetComponentInParent<UnitController>();
        }
        public override TaskStatus OnUpdate()
        {
            if (unit)
            {
                HP.Value = unit.CurrentHP;
                return TaskStatus.Success;
            }
            return TaskStatus.Failure;
        }
    }
}
