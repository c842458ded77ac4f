/*
 * Heals the owner whenever an "EAT_FOOD" message arrives while the skill is active. The heal is
 * the food amount, taken from the message's first argument as an int, times Multiplier, and the
 * skill display is shown.
 */
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor {
    public class PassiveSkillAction_ExtraFoodRecover : PassiveSkillActionBase {

        public float Multiplier = 0.5f;

        private UnitController owner;

        /// <summary>
        /// The owner is stored here because the message handler has no other way to reach the unit
        /// it heals.
        /// </summary>
        protected override void OnActive(UnitController uc) {
            owner = uc;
            Share<MessageCenter>.shared.Register("EAT_FOOD", OnPlayerEatFood);
        }

        protected override void OnDeactive(UnitController uc) {
            Share<MessageCenter>.shared.UnRegister("EAT_FOOD", OnPlayerEatFood);
        }

        private void OnPlayerEatFood(object w, object l) {
            int food = (int)w;
            // Example: food 30 with Multiplier 0.5 adds RoundToInt(15) = 15 to CurrentHP.
            owner.CurrentHP += Mathf.RoundToInt(food * Multiplier);
            this._skill?.Show(Vector3.zero);
        }
    }
}
