/*
 * Raises the owner's base damage while an item cooldown runs: cooldown-start messages add a boost
 * under "IncreaseBaseDamage" and cooldown-finish messages remove it by Id. OnActive must run
 * first, because it sets the owner and boost that the handlers use.
 */
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor {
    public class PassiveSkillAction_IncDamageByCD : PassiveSkillActionBase {

        public float extraDamageModifier = 1f;

        private UnitController owner;
        private UnitPropBoost boost;

        protected override void OnActive(UnitController uc) {
            owner = uc;
            boost = Create(extraDamageModifier);
            Share<MessageCenter>.shared.Register("ITEM_COOL_DOWN_START", increaseDamage);
            Share<MessageCenter>.shared.Register("ITEM_COOL_DOWN_FINISH", decreaseDamage);
        }

        /// <summary>
        /// After unregistering, it keeps removing until the owner no longer holds this boost, so a
        /// boost added by several cooldown starts is fully cleared.
        /// </summary>
        protected override void OnDeactive(UnitController uc) {
            Share<MessageCenter>.shared.UnRegister("ITEM_COOL_DOWN_START", increaseDamage);
            Share<MessageCenter>.shared.UnRegister("ITEM_COOL_DOWN_FINISH", decreaseDamage);
            while (owner != null && boost != null && owner.HasBoostProperty("IncreaseBaseDamage", boost)) decreaseDamage(null, null);
        }

        private void increaseDamage(object w, object l) {
            this._skill?.Show(Vector3.zero);
            // A new boost is built only when the owner no longer holds the current one.
            if (!owner.HasBoostProperty("IncreaseBaseDamage", boost)) boost = Create(extraDamageModifier);
            owner.AddProperty("IncreaseBaseDamage", boost);
        }

        private void decreaseDamage(object w, object l) {
            owner.RemoveProperty("IncreaseBaseDamage", boost.Id);
        }
    }
}
