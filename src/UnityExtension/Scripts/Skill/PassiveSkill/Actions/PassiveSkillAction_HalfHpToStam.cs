/*
 * Trades part of the owner's maximum HP for roll capacity while active. OnActive removes a
 * hpMaxPercent share of base and enhanced max HP in multiples of 20 and clamps current HP. It then
 * adds one RollMax per 20 HP taken, or a value from the "HpMaxLock" property, to the roll
 * controller and as an "IncreaseRollMax" property. OnDeactive gives back exactly the stored
 * amounts.
 */
using UnityEngine;
using SeldaVan;

namespace NorviLor {
    public class PassiveSkillAction_HalfHpToStam : PassiveSkillActionBase {

        private int hpMaxOrg;
        private int hpMaxEnh;
        private PlayerRollController rollCtrl;
        private UnitPropBoost boost;
        private int rollMaxAdded;
        private const float hpMaxPercent = 0.5f;

        protected override void OnActive(UnitController uc) {
            // Each share is rounded down to a multiple of 20, and equipment HP is left out of the
            // enhanced part; total0 rounds the combined pool, which can exceed the sum of the two
            // separate roundings.
            var org0 = 20 * Mathf.FloorToInt(uc.HPMAXOrg / 20 * hpMaxPercent);
            var enh0 = 20 * Mathf.FloorToInt((uc.HpMaxEnhanced - uc.HpMaxEquipment) / 20 * hpMaxPercent);
            var total0 = 20 * Mathf.FloorToInt((uc.HPMAXOrg + uc.HpMaxEnhanced - uc.HpMaxEquipment) / 20 * hpMaxPercent);
            //需要进位差值
            int totalSub = total0 > org0 + enh0 ? total0 - (org0 + enh0) : 0;
            //将进位差值添加到普通生命值这边
            var hpMax_org = org0 + totalSub;
            var hpMax_enh = enh0;
            //查看基础生命高还是增幅生命高
            if (uc.HPMAXOrg > uc.HpMaxEnhanced) {
                //以基础生命值为主
                hpMaxOrg = hpMax_org;
                hpMaxEnh = hpMax_enh;
            } else {
                //以增幅生命值为主
                hpMaxOrg = org0;
                hpMaxEnh = hpMax_enh + totalSub;
            }
            // Example: base 100, enhanced 20, equipment 0 gives org0 40, enh0 0, total0 60. The 20
            // carry goes to the larger base side, so base drops to 40 and enhanced stays 20.
            uc.HPMAXOrg -= hpMaxOrg;
            uc.HpMaxEnhanced -= hpMaxEnh;
            // Lowering max HP can leave current HP above it, so it is clamped.
            if (uc.CurrentHP > uc.HPMAX) {
                uc.CurrentHP = uc.HPMAX;
            }
            int value = (hpMaxOrg + hpMaxEnh) / 20;
            int hp_max_lock = (int)uc.GetUnitProperty("HpMaxLock", 0);
            // Example: 60 HP removed gives 3; a lock of 200 overrides it with 200/20/2 = 5.
            value = hp_max_lock > 0 ? hp_max_lock / 20 / 2 : value;
            rollCtrl = uc.GetComponent<PlayerRollController>();
            if (rollCtrl) {
                rollCtrl.RollMax += value;
                // The amount actually added is stored so OnDeactive subtracts the same number.
                rollMaxAdded = value;
            }
            boost = Create(value);
            uc.AddProperty("IncreaseRollMax", boost);
        }

        protected override void OnDeactive(UnitController uc) {
            // Restores the amounts taken in OnActive, so the two calls must be paired.
            uc.HPMAXOrg += hpMaxOrg;
            uc.HpMaxEnhanced += hpMaxEnh;
            if (rollCtrl) {
                rollCtrl.RollMax -= rollMaxAdded;
            }
            uc.RemoveProperty("IncreaseRollMax", boost.Id);
        }
    }
}
