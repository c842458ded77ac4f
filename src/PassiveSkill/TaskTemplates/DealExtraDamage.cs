/*
 * Deals area damage. OnStart collects every 2D collider inside a circle on the EnemyUnit and
 * EnemyUnitDefence layers and passes the damage to each collider's UnitHit. The UnitController
 * used as the damage source is found once in OnAwake, and the editor draws the area as a gizmo.
 */
using UnityEngine;

using BehaviorDesigner.Runtime.Tasks;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;
using BehaviorDesigner.Runtime;
using NorviLor;
using SeldaVan;
using Mivador;

namespace PassiveSkill
{
    /// <summary>
    /// 制造额外伤害：在指定的位置按指定的半径生成一个碰撞体
    /// </summary>
    [TaskCategory("SCB/Passive Skill")]
    [TaskDescription("制造额外伤害：在指定的位置按指定的半径生成一个碰撞体")]
    public class DealExtraDamage : BehaviorDesigner.Runtime.Tasks.Action
    {
        [Tooltip("伤害中心点位置")]
        public SharedVector3 Position;
        [Tooltip("伤害半径")]
        public SharedFloat Radius;
        [Tooltip("伤害值")]
        public SharedInt Damage;

        public SharedGameObject DamageObject;

        private UnitController uc;

        public override void OnAwake()
        {
            uc = gameObject.GetComponentInParent<UnitController>();
        }

        public override void OnStart()
        {
            int layerMask = LayerMask.GetMask("EnemyUnit", "EnemyUnitDefence");
            // Damage is applied once per matching collider, so a unit with two such colliders that
            // each carry a UnitHit is hit twice.
            var cols = Physics2D.OverlapCircleAll(Position.Value, Radius.Value, layerMask);
            foreach (var c in cols)
            {
                // Only the collider's own GameObject is checked for UnitHit, not its parents or
                // children.
                UnitHit uh = c.GetComponent<UnitHit>();
                if(uh)
                {
                    uh.DealDamage(Damage.Value, uc, null, true);
                }
            }
        }

        public override void OnDrawGizmos()
        {
            // The wire sphere uses the same centre and radius as the damage circle.
            Gizmos.DrawWireSphere(Position.Value, Radius.Value);
        }
    }
}
