/*
 * Splashes part of the player's damage onto units around the struck target. While active it
 * listens for "PLAYER_DAMAGE_OTHERS". When the owner's "PLAYER_DUEL_PURSUE" property is above 0.5
 * and isDoingDamage is clear, it sets that lock and damages every UnitHit within AoeRadius on
 * AoeMask except the original target. CoResetDamage clears the lock half a second after a handler
 * call that did not splash.
 */
using Mivador;
using SeldaVan;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace NorviLor {
    public class PassiveSkillAction_FightBackRange : PassiveSkillActionBase {

        public LayerMask AoeMask;
        public float AoeRadius = 1.5f;
        public float AoePercent = 0.75f;

        private UnitController owner;
        /// <summary>
        /// Lock set by a splash; only CoResetDamage clears it.
        /// </summary>
        private bool isDoingDamage;

        protected override void OnActive(UnitController uc) {
            owner = uc;
            Share<MessageCenter>.shared.Register("PLAYER_DAMAGE_OTHERS", OnFightBackRange);
        }

        protected override void OnDeactive(UnitController uc) {
            Share<MessageCenter>.shared.UnRegister("PLAYER_DAMAGE_OTHERS", OnFightBackRange);
        }

        private void OnFightBackRange(object w, object l) {
            var param = l as PlayerDamageParam;
            // The message's second argument must be a PlayerDamageParam with a target; anything
            // else is ignored.
            UnitController damageTarget = param?.Target;
            if(damageTarget == null) {
                return;
            }
            if (!isDoingDamage && owner.GetUnitProperty("PLAYER_DUEL_PURSUE", 0f) > 0.5f) {
                isDoingDamage = true;
                int damageValue = param.Value;
                var collders = Physics2D.OverlapCircleAll(damageTarget.transform.position, AoeRadius, AoeMask);
                // The Where filter drops colliders without a UnitHit component, and the target
                // itself is skipped so it is not hit a second time.
                foreach (var uh in collders.Select(m=>m.GetComponent<UnitHit>()).Where(m=>m)) {
                    // Example: a hit of Value 40 with AoePercent 0.75 deals RoundToInt(30) = 30 to
                    // each neighbour.
                    if (uh.UnitCtrl != damageTarget)
                        uh.DealDamage(Mathf.RoundToInt(AoePercent * damageValue), owner);
                }
            } else {
                // The coroutine is started by name on this component, so that component's
                // GameObject must be active for the lock to be cleared.
                StartCoroutine("CoResetDamage");
            }
        }

        //设置isDoingDamage重置
        private IEnumerator CoResetDamage() {
            yield return new WaitForSeconds(0.5f);
            isDoingDamage = false;
            yield return null;
        }
    }
}
