/*
 * Listens for the player's damage messages while active. On hits whose AttackIndex is 3, it deals
 * an extra hit of Value times Multiplier to the target and stops the player effect spawned on
 * activation.
 */
using UnityEngine;
using SeldaVan;

namespace NorviLor
{
    public class PassiveSkillAction_WeaponMaster : PassiveSkillActionBase
    {
        public GameObject HitFx;
        public ParticleSystem PlayerFx;
        public float YOffset;
        public float Multiplier = 2;
        ParticleSystem fx;

        int? attackId;

        protected override void OnActive(UnitController uc)
        {
            attackId = null;
            if (fx == null)
            {
                fx = GameObject.Instantiate(PlayerFx, transform.parent);
                fx.transform.localPosition = new Vector3(0, YOffset, 0);
            }
            Mivador.Share<Mivador.MessageCenter>.shared.Register("PLAYER_DAMAGE_OTHERS", OnPlayerDamageEnemy);
        }

        void OnPlayerDamageEnemy(object w, object l)
        {
            var p = l as PlayerDamageParam;
            // After the first qualifying hit, attackId limits handling to messages with that Id;
            // OnActive clears it.
            if (attackId != null && attackId != p.Id) { return; }
            if (p.AttackIndex != 3) { return; }

            var uh = p.Target.GetComponentInChildren<UnitHit>();
            if (uh)
            {
                // E.g. Value 15 with Multiplier 2 deals an extra 30.
                int damage = Mathf.RoundToInt(p.Value * Multiplier);
                uh.DealDamage(damage, p.Player, hitFx: HitFx);
            }

            if (fx && fx.isPlaying)
            {
                fx.Stop();
            }
            attackId = p.Id;
        }

        protected override void OnDeactive(UnitController uc)
        {
            if (fx)
            {
                fx.Stop();
                // The 3-second delay lets particles already emitted play out after Stop.
                Destroy(fx.gameObject, 3);
                fx = null;

            }
            Mivador.Share<Mivador.MessageCenter>.shared.UnRegister("PLAYER_DAMAGE_OTHERS", OnPlayerDamageEnemy);
        }
    }
}
