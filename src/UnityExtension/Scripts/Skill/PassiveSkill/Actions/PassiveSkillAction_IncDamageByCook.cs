/*
 * Builds a lasting damage bonus from eating. Every "EAT_FOOD" message whose second argument is not
 * false raises current by increment, capped at max. The new value goes into one
 * "IncreaseBaseDamage" boost, created on the first meal and updated in place afterwards. The skill
 * display shows the running value.
 */
using System.Collections;
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor {
    public class PassiveSkillAction_IncDamageByCook : PassiveSkillActionBase {

        [SerializeField]
        private float increment = 0.02f;
        [SerializeField]
        private float max = 2.0f;

        /// <summary>
        /// current is not reset on deactivation, so a reactivation resumes from the stored value.
        /// </summary>
        private float current = 0f;
        private UnitController player;
        private UnitPropBoost boost;

        protected IEnumerator InitUI() {
            // Waits one frame before pushing the stored value to the skill display on activation.
            yield return null;
            this._skill?.SetPercent(current);
        }

        protected override void OnActive(UnitController uc) {
            player = uc;
            Share<MessageCenter>.shared.Register("EAT_FOOD", OnEatFood);
            CoroutineUtil.shared.StartCoroutine(InitUI());
        }

        protected override void OnDeactive(UnitController uc) {
            Share<MessageCenter>.shared.UnRegister("EAT_FOOD", OnEatFood);
        }

        private void OnEatFood(object w, object l) {
            // Messages whose second argument equals false are ignored.
            if (l.Equals(false)) {
                return;
            }
            // Example: 0.02 per meal reaches the 2.0 cap after 100 meals; further meals change
            // nothing.
            current = Mathf.Clamp(current + increment, 0f, max);
            if (boost == null) {
                boost = Create(current);
                player.AddProperty("IncreaseBaseDamage", boost);
            } else {
                boost.Value = current;
            }

            this._skill?.Show(Vector3.zero);
            this._skill?.SetPercent(current);
        }
    }
}
