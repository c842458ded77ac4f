using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor {
    public class PassiveSkillAction_FightBackStun : PassiveSkillActionBase {

        private UnitController owner;
        private bool isDoingDamage;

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
                    Debug.LogError("failed to get buff on gameObject", base.gameObject);
                    return;
                }
                buff.DurationMin = param.IsBoss ? buff.DurationMin*0.5f : buff.DurationMin;
                buff.DurationMax = param.IsBoss ? buff.DurationMax * 0.5f : buff.DurationMax;
                param.Target.TheBuffMgr.AddBuff(buff.Buff);
            }
        }
    }
}
