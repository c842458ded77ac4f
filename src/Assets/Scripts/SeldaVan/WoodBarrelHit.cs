/*
 * Barrel hit handler that, when struck by an enemy unit or a bullet obstacle detector, applies
 * m_buff for m_duration seconds to nearby enemies. Other triggers go to the base barrel handling
 * unless they come from a Pushable, and those are ignored.
 */
using UnityEngine;
using System.Linq;
using LordeTo;
using NorviLor;

namespace SeldaVan
{
    public class WoodBarrelHit : BarrelHit
    {
        public BuffMgr.BuffEnum m_buff = BuffMgr.BuffEnum.STUN;
        public float m_duration = 3f;
        public GameObject hitFx;
        public GameObject damageObj;

        public override void OnTriggerEnter2DGameObject(GameObject otherGo)
        {
            bool gotoPush = false;
            int mask = LayerMask.GetMask("EnemyUnit", "EnemyUnitDefence");
            // The layer bit is 1 shifted by the layer index, nonzero after the AND only for
            // EnemyUnit or EnemyUnitDefence; enemy hits also turn off pushing.
            if (HitUnit(otherGo) && (1 << otherGo.layer & mask) != 0)
            {
                gotoPush = true;
                DisablePush();
                UnderAttack(otherGo);
            }
            // check if the unit damage or bullet collide with
            else if (otherGo.layer == 0 && otherGo.GetComponent<BulletObstacleDetection>())// Layer 0:Default -> Unit/MapData/UnitObstacleDetection
            {
                gotoPush = true;
                UnderAttack(otherGo);
            }
            else if (!otherGo.GetComponentInParent<Pushable>())
            {
                // Objects under a Pushable get neither base handling nor the area buff.
                base.OnTriggerEnter2DGameObject(otherGo);
            }
          

            if (gotoPush)
            {
                ApplyAreaBuff();
            }
        }

        protected override void OnHitSpecialEffect(GameObject other)
        {
            // The hit effect is created only once the barrel's unit is dead.
            if (!_uc.Alive)
                CreateFx(hitFx, other);
        }

        void ApplyAreaBuff()
        {
            int mask = LayerMask.GetMask("EnemyUnit", "EnemyUnitDefence");
            // Search radius is 0.5 around the barrel, on the enemy layers only.
            var colliders = Physics2D.OverlapCircleAll(transform.position, 0.5f, mask);
            var ucs = colliders.Select(m => m.GetComponentInParent<UnitController>())
                .Where(m => m && !m.GetComponentInChildren<PuddleHit>());

            foreach (var uc in ucs)
            {
                ApplyBuff(uc.gameObject, m_buff, m_duration);
            }
        }
    }
}
