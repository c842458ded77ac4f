/*
 * Behavior Designer condition for special charge damage: it succeeds when rolls are enabled, the
 * unit has a non-zero PlayerChargeDamageSpecial property and is not standing in water, and then
 * raises OnPlayerChargeDamage.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Rewired;
using SCBInput;
using NorviLor;

namespace SeldaVan
{
    [TaskCategory("SCB/Player")]
    [TaskDescription("determine whether player can do charge action")]
    public class BDPlayerCanChargeDamageSpecial : Conditional
    {
        public static event System.Action OnPlayerChargeDamage;

        public override void OnAwake()
        {
        }

        public override TaskStatus OnUpdate()
        {
            if (PlayerRollController.Disabled)
            {
                return TaskStatus.Failure;
            }

            var unit = GetComponent<UnitController>();
            if (unit == null)
            {
                return TaskStatus.Failure;
            }

            // Unlike the plain charge-damage check, PlayerCharge is not consulted here; only the
            // special property gates it.
            if (Mathf.Approximately(unit.GetUnitProperty("PlayerChargeDamageSpecial", 0f), 0))
            {
                return TaskStatus.Failure;
            }

            var hits = Physics2D.OverlapCircleAll(unit.transform.position, 0.06f);
            if (hits != null && hits.Length > 0)
            {
                foreach (var hit in hits)
                {
                    if (hit.isTrigger && hit.tag == "Water")
                    {
                        return TaskStatus.Failure;
                    }
                }
            }

            // The static event fires once per successful update, after every failure check has
            // passed, so subscribers hear about each granted tick.
            if (OnPlayerChargeDamage != null)
            {
                OnPlayerChargeDamage();
            }

            return TaskStatus.Success;
        }
    }

}
