/*
 * When an item's cooldown finishes, deals 10 damage to every unit with a UnitHit inside a circle
 * around the owner, and attaches one of three periodic-damage buffs chosen at random for each
 * trigger. OnActive builds the three buff handlers, records the owner and subscribes to the
 * cooldown message, and OnDeactive unsubscribes. The same handler instances are reused on every
 * trigger, so all hits share their settings.
 */
using Mivador;
using SeldaVan;
using System;
using System.Linq;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillAction_RangeByItem : PassiveSkillActionBase
    {
        //触发范围
        public float AoeRadius = 1.5f;
        //触发效果
        public float AoePercent = 0.75f;
        public LayerMask AoeMask;
        UnitController owner;

        BuffPeriodicDamage_Handler<BuffPeriodicDamageFire> buffFire;
        BuffPeriodicDamage_Handler<BuffPeriodicDamageBleed> buffBleed;
        BuffPeriodicDamage_Handler<BuffPeriodicDamagePoisonByHP> buffPoison;
        protected override void OnActive(UnitController uc)
        {
            buffFire = new BuffPeriodicDamage_Handler<BuffPeriodicDamageFire>();
            buffBleed = new BuffPeriodicDamage_Handler<BuffPeriodicDamageBleed>();
            buffPoison = new BuffPeriodicDamage_Handler<BuffPeriodicDamagePoisonByHP>();
            // All three handlers get the same damage of 5, duration of 5 and a maximum stack count
            // of 1.
            buffFire.Damage = buffBleed.Damage = buffPoison.Damage = 5;
            buffFire.Duration = buffBleed.Duration = buffPoison.Duration = 5;
            buffBleed.MaxBuffCount = buffPoison.MaxBuffCount = buffFire.MaxBuffCount = 1;
            owner = uc;
            MessageCenter.shared.Register(("ITEM_COOL_DOWN_FINISH"), RandomEffectDamage);
        }
        protected override void OnDeactive(UnitController uc)
        {
            MessageCenter.shared.UnRegister(("ITEM_COOL_DOWN_FINISH"), RandomEffectDamage);
        }

        private void RandomEffectDamage(object w, object l)
        {
            // Finds colliders on AoeMask within AoeRadius of the owner and keeps those that have a
            // UnitHit, using Unity's object truth test. The query is lazy and runs once, when the
            // chosen branch loops over it.
            var hit_list = Physics2D.OverlapCircleAll(owner.gameObject.transform.position, AoeRadius, AoeMask).Select(m => m.GetComponent<UnitHit>()).Where(m => m);
            // The integer overload of Random.Range excludes its upper bound, so index is 0, 1 or 2
            // with equal chance. The default branch is therefore never taken.
            int index = UnityEngine.Random.Range(0, 3);
            switch (index)
            {
                case 0:
                    foreach (var one in hit_list)
                    {
                        one.DealDamage(Mathf.RoundToInt(10), owner, buffFire);
                    }
                    break;
                case 1:
                    foreach (var one in hit_list)
                    {
                        one.DealDamage(Mathf.RoundToInt(10), owner, buffBleed);
                    }
                    break;
                case 2:
                    foreach (var one in hit_list)
                    {
                        one.DealDamage(Mathf.RoundToInt(10), owner, buffPoison);
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
