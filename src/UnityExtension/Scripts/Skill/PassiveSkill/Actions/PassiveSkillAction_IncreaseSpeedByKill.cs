/*
 * Speeds the owner up after a qualifying kill. The kill must come from the owner with the required
 * weapon type, on a unit whose layer is in EnemyLayers, and the owner's latest arrow hit must have
 * been critical. The "IncreaseMoveSpeed" boost is then held for speedUpDuration seconds, counted
 * in Update. Kills during that time neither stack nor extend it.
 */
using SeldaVan;
using UnityEngine;
using Mivador;

namespace NorviLor {
    public class PassiveSkillAction_IncreseSpeedByKill : PassiveSkillActionBase {

        [Header("Layer组别")]
        public LayerMask EnemyLayers;

        [Header("武器类型限制 空为不限制")]
        public string WeaponType = "Bow";

        [Header("速度提升比率")]
        public float speedUpValue = 0.5f;

        [Header("持续时间")]
        public float speedUpDuration = 5f;

        /// <summary>
        /// Exposes the boost duration as this action's parameter.
        /// </summary>
        public override object Param => speedUpDuration;

        private UnitController owner;
        private bool isSpeedUp;
        private float timeElapsed;
        private UnitPropBoost boost;
        /// <summary>
        /// Set on every "Player_Arrow_Hit", so only the most recent arrow's critical flag counts.
        /// </summary>
        private bool is_critical_accumulate;

        protected override void OnActive(UnitController uc) {
            owner = uc;
            boost = Create(speedUpValue);
            Mivador.Share<MessageCenter>.shared.Register("UnitAKillUnitB", OnEnemyDead);
            Mivador.Share<MessageCenter>.shared.Register("Player_Arrow_Hit", OnArrowHitEnemy);
        }

        protected override void OnDeactive(UnitController uc) {
            Mivador.Share<MessageCenter>.shared.UnRegister("UnitAKillUnitB", OnEnemyDead);
            Mivador.Share<MessageCenter>.shared.UnRegister("Player_Arrow_Hit", OnArrowHitEnemy);
        }

        private bool CheckWeaponType(string target_type) {
            // An empty WeaponType accepts every weapon.
            if (WeaponType == string.Empty) {
                return true;
            }
            return target_type == WeaponType;
        }

        private void OnEnemyDead(object w, object l) {
            // Kill message: the first argument holds the damage data and the second the killed
            // unit.
            UnitDamageParam param = w as UnitDamageParam;
            UnitController target = l as UnitController;
            if (param == null || target == null) {
                return;
            }
            if(owner == param.Source && CheckWeaponType(param.WeaponType) && !isSpeedUp && is_critical_accumulate) {
                // Tests the killed unit's layer bit in the mask; for example, layer 8 checks bit
                // value 256.
                if (((1 << target.gameObject.layer) & EnemyLayers) == 0) {
                    return;
                }
                isSpeedUp = true;
                owner.AddProperty("IncreaseMoveSpeed", boost);
            }
        }

        private void OnArrowHitEnemy(object w, object l) {
            RangeWeaponArrow arrow = w as RangeWeaponArrow;
            if(arrow == null) {
                return;
            }
            is_critical_accumulate = arrow.CriticalArrow;
        }

        private void Update() {
            if (isSpeedUp) {
                // Example: with 5 seconds, the boost is removed on the first frame after the total
                // reaches 5, and the timer resets for the next kill.
                if(timeElapsed < speedUpDuration) {
                    timeElapsed += Time.deltaTime;
                } else {
                    timeElapsed = 0;
                    owner.RemoveProperty("IncreaseMoveSpeed", boost.Id);
                    isSpeedUp = false;
                }
            }
        }
    }
}
