/*
 * Adds a flat extraDamageValue to hits on targets whose HPMAX exceeds hpThreshold, and shows the
 * skill display when it does.
 */
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor {
    public class PassiveSkillAction_GiantKiller : PassiveSkillActionBase, IExtraDamage {

        //目标血量阈值
        public float hpThreshold = 400;
        //附加伤害
        public int extraDamageValue = 20;

        private UnitController owner;
        private int? attackId;

        public ExtraDamageStage Stage {
            get { return ExtraDamageStage.Normal; }
        }

        public int GetExtraDamage(UnitController target, int damage) {
            int extraDamage = 0;
            // Strict comparison: with the defaults a target with 500 HPMAX takes 20 extra, one
            // with 400 takes none, and the incoming damage is ignored.
            if (target.HPMAX > hpThreshold) {
                extraDamage = extraDamageValue;
                this._skill?.Show(Vector3.zero);
            }
            return extraDamage;
        }
    }
}
