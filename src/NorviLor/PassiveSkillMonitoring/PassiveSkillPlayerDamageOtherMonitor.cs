/*
 * Triggers the actions when the owning unit damages another unit while it holds a weapon of
 * WeaponCategoryName and its PLAYER_ATTACK_INDEX property equals AttackIndex. It registers itself
 * with the MessageCenter on activation, and the attribute routes PLAYER_DAMAGE_OTHERS to the
 * handler. Any exception inside the handler is swallowed.
 */
using Mivador;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillPlayerDamageOtherMonitor : PassiveSkillMonitorBase
    {
        public string WeaponCategoryName = "SingleHandSword";

        public int AttackIndex = 3;

        protected override void OnActive(SeldaVan.UnitController uc)
        {
            Share<MessageCenter>.shared.Register(this);
        }

        protected override void OnDeactive(SeldaVan.UnitController uc)
        {
            Share<MessageCenter>.shared.UnRegister(this);
        }

        [OnMessageAttribute("PLAYER_DAMAGE_OTHERS")]
        void OnMsg(object w, object l)
        {
            try
            {
                var unitInstanceId = (int) w;

                if (this._UC.UnitInstanceID != unitInstanceId)
                    return;

                // An empty WeaponCategoryName accepts any weapon; otherwise the category must
                // match exactly.
                if (this._UC.Weapons.CurWeapon().CategoryName != WeaponCategoryName &&
                    !string.IsNullOrEmpty(WeaponCategoryName))
                    return;

                // The property is a float that defaults to -1; Approximately compares it with the
                // int AttackIndex, so 3.0 matches 3.
                var curAtkIndex = _UC.GetUnitProperty("PLAYER_ATTACK_INDEX", -1);
                if (!Mathf.Approximately(curAtkIndex, AttackIndex))
                    return;
                TriggerActions();
            }
            catch
            {
            }
        }
    }
}
