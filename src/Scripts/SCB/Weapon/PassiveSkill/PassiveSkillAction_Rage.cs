/*
 * Randomly starts a timed rage on hits, adding damage to a limited number of them. With no rage
 * running, each hit rolls against initialProb plus probPerHp for every full 20 HP lost. On success
 * the timer and hit counter start and onFire gets true. During rage each hit adds extraDamage
 * until the counter or the timer ends it with false.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
	public class PassiveSkillAction_Rage : PassiveSkillActionBase, IExtraDamage
	{
		[SerializeField] float duration = 10;
		[SerializeField] float initialProb = .1f;
		[SerializeField] float probPerHp = .1f;
		[SerializeField] int damageCount = 3;
		[SerializeField] int extraDamage = 40;
		[SerializeField] TiggerEvent onFire;

		int counter;
		float timer;

		UnitController owner;

		private void Update()
		{
			if(timer <= 0)
			{
				return;
			}

			timer -= Time.deltaTime;
			if(timer <= 0)
			{
				onFire.Invoke(false);
			}
		}

		public int GetExtraDamage(UnitController target, int damage)
		{
			int extraDamageRet = 0;

			// After the counter runs out, no new roll happens until the timer expires, and the hit
			// that starts rage gets no extra damage.
			if (counter > 0 && timer > 0)
			{
				--counter;
				extraDamageRet = extraDamage;
				if(counter == 0)
				{
					onFire.Invoke(false);
				}

				_skill.Show(Vector3.zero);
			}
			else if(timer <= 0)
			{
				int lostHp = (owner.HPMAX - owner.CurrentHP);
				int times = lostHp / 20;
				// For example, HPMAX 100 and CurrentHP 45 give 55 lost, times 2 and prob 0.1 + 0.2
				// = 0.3.
				float prob = initialProb + times * probPerHp;
				if(Random.value <= prob)
				{
					timer = duration;
					counter = damageCount;
					onFire.Invoke(true);
					_skill.StartCD(duration);
				}
			}

			return extraDamageRet;
		}

		protected override void OnActive(UnitController uc)
		{
			owner = uc;
		}

		public ExtraDamageStage Stage => ExtraDamageStage.Normal;

		[System.Serializable]
		class TiggerEvent : UnityEngine.Events.UnityEvent<bool> { }
	}
}
