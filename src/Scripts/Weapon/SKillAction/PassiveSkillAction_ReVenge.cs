/*
 * Grants a temporary base-damage bonus after the owner is beaten; the bonus shrinks with each hit
 * the owner lands and expires after a timer. OnActive creates a property boost and registers it
 * under IncreaseBaseDamage. The message handler and Update change multiplier, and UpdateMultifier
 * writes it into the boost. OnDeactive removes the boost and the AttUp visual effect.
 */
using UnityEngine;
using SeldaVan;
using Mivador;

namespace NorviLor
{
    public class PassiveSkillAction_Revenge : PassiveSkillActionBase
    {
		[SerializeField]
		private float duration = 10.0f;
		[SerializeField]
		private float damageIncrease = 1;
        [SerializeField]
        private float reduce = 0.25f;
		
        UnitController owner;
        float multiplier;
        float timer;
        UnitPropBoost boost;
        protected override void OnActive(UnitController uc)
        {
            owner = uc;
            // The boost is built from multiplier, which is 0 on first activation, so there is no
            // bonus until the owner is beaten.
            boost = Create(multiplier);
			owner.AddProperty("IncreaseBaseDamage", boost);
			MessageCenter.shared.Register("UnitABeatUnitB", OnPlayerReceiveDamage);
        }
        protected override void OnDeactive(UnitController uc)
        {
			MessageCenter.shared.UnRegister("UnitABeatUnitB", OnPlayerReceiveDamage);
			if (boost != null)
            {
                uc.RemoveProperty("IncreaseBaseDamage", boost.Id);
                boost = null;
                uc.TheBuffMgr.RemoveBuffVisualEffect("AttUp");
            }
        }

       

        private void OnPlayerReceiveDamage(object w, object l)
		{
            // l is the beaten unit. When it is the owner, the bonus is reset to the full
            // damageIncrease for duration seconds, and the skill's cooldown display restarts.
            if (l!=null && l.Equals(owner))
            {
                timer = duration;
                UpdateMultifier(damageIncrease);
                _skill.Show(Vector3.zero);
                _skill.StartCD(duration);
            }
            // w carries the damage source, and each hit the owner deals lowers the bonus by
            // reduce. Example: with the defaults, 1 falls to 0.75, 0.5, 0.25 and then 0 over four
            // hits.
            UnitDamageParam param = w as UnitDamageParam;
            if (param!= null && param.Source && param.Source.Equals(owner))
            {
                UpdateMultifier(multiplier - reduce);
            }
		}

		void Update()
		{
            // Counts down only while a bonus is active; when the timer runs out, the bonus drops
            // to 0.
            if (multiplier <= 0 || timer <= 0)
            {
                return;
            }
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                UpdateMultifier(0);
            }
		}


        private void UpdateMultifier(float val)
        {
            if (!owner)
            {
                return;
            }
            // Clamping to the range 0 to damageIncrease keeps repeated reductions from going below
            // zero. Reaching 0 also clears the timer, so Update stops counting.
            multiplier = Mathf.Clamp(val, 0f, damageIncrease);
            boost.Value = multiplier;
            if (multiplier <= 0)
            {
                timer = 0;
            }
        }

    }
}
