/*
 * Applies a buff on hammer hits. On each "PLAYER_DAMAGE_OTHERS" message, it checks that the
 * player's current weapon category is "Hammer" and that the owner's "PLAYER_DUEL_PURSUE" property
 * is above 0.5. If so, it sets the durations on the BuffPeriodicDamage of this same GameObject and
 * adds that buff to the target, with boss targets getting half the duration range.
 */
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor {
    public class PassiveSkillAction_FightBackStun : PassiveSkillActionBase {

        private UnitController owner;
        private bool isDoingDamage;
        /// <summary>
        /// The first durations read from the buff are copied once, so later halving always starts
        /// from the original values instead of compounding.
        /// </summary>
        private bool hasBaseDuration;
        private float baseDurationMin;
        private float baseDurationMax;

        protected override void OnActive(UnitController uc) {
            owner = uc;
            Share<MessageCenter>.shared.Register("PLAYER_DAMAGE_OTHERS", OnFightBackRange);
        }

        protected override void OnDeactive(UnitController uc) {
            Share<MessageCenter>.shared.UnRegister("PLAYER_DAMAGE_OTHERS", OnFightBackRange);
        }

        private void OnFightBackRange(object w, object l) {
            PlayerDamageParam param = l as PlayerDamageParam;
            if(param == null) {
                return;
            }
            if (param.Player.Weapons.CurWeapon().CategoryName == "Hammer" && owner.GetUnitProperty("PLAYER_DUEL_PURSUE", 0f) > 0.5f) {
                var buff = base.gameObject.GetComponent<BuffPeriodicDamage>();
                if (buff == null) {
                    // Without the BuffPeriodicDamage component there is nothing to apply, so the
                    // hit is logged and skipped.
                    Debug.LogError("failed to get buff on gameObject", base.gameObject);
                    return;
                }
                if (!hasBaseDuration) {
                    baseDurationMin = buff.DurationMin;
                    baseDurationMax = buff.DurationMax;
                    hasBaseDuration = true;
                }
                // Example: a base range of 2 to 4 seconds becomes 1 to 2 for a boss and stays 2 to
                // 4 otherwise; the shared component's fields are rewritten on every qualifying
                // hit.
                buff.DurationMin = param.IsBoss ? baseDurationMin*0.5f : baseDurationMin;
                buff.DurationMax = param.IsBoss ? baseDurationMax * 0.5f : baseDurationMax;
                param.Target.TheBuffMgr.AddBuff(buff.Buff);
            }
        }
    }
}
