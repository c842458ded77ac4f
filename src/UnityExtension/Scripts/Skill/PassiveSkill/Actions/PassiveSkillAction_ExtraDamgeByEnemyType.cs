/*
 * Adds a bonus hit for targets of one unit category. When the target's EnemyType matches
 * enemyType, the bonus is the incoming damage scaled by damageMultiplier, and the skill display is
 * shown.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor {
    public class PassiveSkillAction_ExtraDamgeByEnemyType : PassiveSkillActionBase, IExtraDamage {

        public UnitCategory enemyType = UnitCategory.None;
        public float damageMultiplier = 0.5f;

        public ExtraDamageStage Stage {
            get { return ExtraDamageStage.Normal; }
        }

        /// <summary>
        /// Example: damage 20 with multiplier 0.5 gives 10 extra, while a non-matching target gives
        /// 0.
        /// </summary>
        public int GetExtraDamage(UnitController target, int damage) {
            int extraDamage = 0;
            if(target.EnemyType == enemyType) {
                extraDamage = Mathf.RoundToInt(damage * damageMultiplier);
                this._skill?.Show(Vector3.zero);
            }
            return extraDamage;
        }
    }
}
