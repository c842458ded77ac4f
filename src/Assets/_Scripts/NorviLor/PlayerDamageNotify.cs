/*
 * Turns the player's attack trigger contacts with enemy units into PLAYER_DAMAGE_OTHERS messages.
 * OnTriggerEnter2D builds one PlayerDamageParam per contact and queues it, and Update sends at
 * most one per frame, so three contacts in one frame reach listeners over three frames. The static
 * counter goes up on each Spine animation start and becomes the Id, so contacts between two
 * animation starts share an Id.
 */
using UnityEngine;
using SeldaVan;
using System.Collections.Generic;
using Spine.Unity;
using Spine;
using Mivador;

namespace NorviLor
{
    public class PlayerDamageNotify : MonoBehaviour, IDamageSource
    {
        public int Damage { get; set; }

        public bool FullStrength { get; set; }

        public UnitController UC { get; set; }

        static int counter;

        Queue<PlayerDamageParam> queue;

        private void Awake()
        {
            // counter is static, so the Awake of any instance resets the Id sequence that all
            // instances share.
            counter = 0;
            queue = new Queue<PlayerDamageParam>();
            UC = GetComponentInParent<UnitController>();
        }

        private void Start()
        {
            var skeleton = GetComponentInParent<SkeletonAnimation>();
            if (skeleton) {
                skeleton.AnimationState.Start += (TrackEntry track) =>
                {
                    ++counter;
                };
            }
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if ((collision.gameObject.layer != LayerMask.NameToLayer("EnemyUnit")) && (collision.gameObject.layer != LayerMask.NameToLayer("EnemyUnitDefence"))) {
                return;
            }

            var hit = collision.GetComponent<UnitHit>();
            if (hit == null) {
                return;
            }

            // AttackIndex is the unit's PLAYER_ATTACK_INDEX property rounded to an int, with -1
            // passed as the fallback.
            PlayerDamageParam param = new PlayerDamageParam
            {
                Id = counter,
                Value = Damage,
                Buff = UC.TheBuffMgr,
                Target = hit.UnitCtrl,
                Player = UC,
                FullStrength = FullStrength,
                AttackIndex = Mathf.RoundToInt(UC.GetUnitProperty("PLAYER_ATTACK_INDEX", -1f))
            };
            queue.Enqueue(param);
        }

        private void Update()
        {
            if (queue.Count > 0) {
                var item = queue.Dequeue();
                MessageCenter.shared.SendMessage("PLAYER_DAMAGE_OTHERS", UC.UnitInstanceID, item);
            }
        }

        public void OnHitTarget(UnitController target, GameObject source)
        {
            var weapon = UC.Weapons.CurWeapon();
            if (weapon != null) {
                weapon.OnHitTarget(target, source);
                return;
            }


            // Without a current weapon, the target loses the unit's DefaultDamage directly.
            target.CurrentHP -= UC.DefaultDamage;
        }
    }
}
