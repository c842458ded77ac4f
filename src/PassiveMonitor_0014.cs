/*
 * Builds up a base damage bonus across a hammer combo. Each hit at a new attack index adds
 * DmgIncValue to the unit's IncreaseBaseDamage property, and _DmgInc keeps the running total.
 * ResetEffect subtracts the bonus again when the combo index goes negative, when the weapon
 * changes, when the combo reaches index 3, or on deactivation. _lastIndex holds the attack index
 * that last added a bonus, so repeated hits in the same step add nothing.
 */
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillMonitor_0014 : PassiveSkillMonitorBase
    {
        private IPassiveSkill _skill;

        public string WeaponCategoryName = "Hammer";

        [Header("伤害提升, 小数表示")] public float DmgIncValue = 0.25f;

        private int _lastIndex = -1;

        /// <summary>
        /// Running total added to IncreaseBaseDamage, so ResetEffect can take back exactly what was
        /// added.
        /// </summary>
        private float _DmgInc;

        protected override void OnActive(UnitController uc)
        {
            _skill = this.GetComponent<IPassiveSkill>();
            Share<MessageCenter>.shared.Register(this);
        }

        protected override void OnDeactive(UnitController uc)
        {
            Share<MessageCenter>.shared.UnRegister(this);
            ResetEffect();
        }

        void ResetEffect(bool showInfo = true)
        {
            // The info popup appears only when a combo was under way and a bonus was applied.
            if (showInfo && _lastIndex != -1 && _DmgInc != 0)
            {
                _skill.Show(_UC.transform.position);
            }

            if (_DmgInc != 0)
            {
                _UC.AddUnitProperty("IncreaseBaseDamage", -_DmgInc);
                _DmgInc = 0;
            }

            _lastIndex = -1;
        }

        void AddEffect(float value)
        {
            _UC.AddUnitProperty("IncreaseBaseDamage", value);
            _DmgInc += value;
            _skill.Show(_UC.transform.position);
        }

        [OnMessage("PLAYER_ATTACK_INDEX")]
        void OnMsgAttackIndex(object w, object l)
        {
            // This message carries the unit id in l and the index in w, the reverse order of
            // PLAYER_DAMAGE_OTHERS below.
            if (_UC.UnitInstanceID != (int) l)
                return;

            var index = (int) w;

            // A negative index ends the combo; when the effect is already reset, _lastIndex is -1,
            // so a -1 index does nothing.
            if (index < 0 && index != _lastIndex)
            {
                ResetEffect();
            }
        }

        [OnMessage("SYSTEM_PLAYER_SET_WEAPON_INDEX")]
        void OnMsgWeapon(object w, object l)
        {
            try
            {
                var unitInstanceId = (int) l;
                if (_UC.UnitInstanceID != unitInstanceId)
                    return;

                ResetEffect();
            }
            catch
            {
            }
        }

        [OnMessage("PLAYER_DAMAGE_OTHERS")]
        void OnMsg(object w, object l)
        {
            try
            {
                var unitInstanceId = (int) w;

                if (_UC.UnitInstanceID != unitInstanceId)
                    return;

                if (this._UC.Weapons.CurWeapon().CategoryName != WeaponCategoryName &&
                    !string.IsNullOrEmpty(WeaponCategoryName))
                    return;

                // Trace with 0.25: hits at indices 0, 1 and 2 add up to 0.75, and index 3 adds
                // 0.25 for 1.0. ResetEffect(false) then subtracts the whole 1.0, and afterwards
                // _lastIndex is set to 3.
                var curAtkIndex = Mathf.RoundToInt(_UC.GetUnitProperty("PLAYER_ATTACK_INDEX", -1));

                if (curAtkIndex < 0 || _lastIndex == curAtkIndex)
                {
                    if (curAtkIndex < 0)
                    {
                        // A negative index only shows the info and leaves the bonus unchanged.
                        _skill.Show(_UC.transform.position);
                    }

                    return;
                }

                AddEffect(DmgIncValue);

                if (curAtkIndex == 3)
                {
                    ResetEffect(false);
                }

                _lastIndex = curAtkIndex;
            }
            catch
            {
            }
        }
    }
}
