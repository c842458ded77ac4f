/*
 * Deals an additional hit, scaled by Multiplier, whenever a "PLAYER_DAMAGE_OTHERS" message reports
 * full-strength damage. Param exposes the multiplier, and the subscription lasts from OnActive to
 * OnDeactive.
 */
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillAction_ExtraDamge : PassiveSkillActionBase
    {
        public float Multiplier = 2f;

        private UnitController owner;
        private PlayerHit hit;

        public override object Param
        {
            get
            {
                return Multiplier;
            }
        }

        protected override void OnActive(UnitController uc)
        {
            owner = uc;

            Share<MessageCenter>.shared.Register("PLAYER_DAMAGE_OTHERS", OnPlayerDamageEnemy);
        }

        protected override void OnDeactive(UnitController uc)
        {
            Share<MessageCenter>.shared.UnRegister("PLAYER_DAMAGE_OTHERS", OnPlayerDamageEnemy);
        }

        private void OnPlayerDamageEnemy(object w, object l)
        {
            var param = l as PlayerDamageParam;
            // Only full-strength hits carried as PlayerDamageParam qualify; other payloads are
            // ignored.
            if (param == null || !param.FullStrength)
            {
                return;
            }
            
            var targetHit = param.Target.GetComponentInChildren<UnitHit>();
            if (targetHit)
            {
                // With the default 2, a 35-point hit adds another 70.
                int extraDamage = Mathf.RoundToInt(param.Value * Multiplier);
                // The damage is credited to the player named in the message and goes to the
                // target's UnitHit child.
                targetHit.DealDamage(extraDamage, param.Player, null);
            }
        }
    }
}
