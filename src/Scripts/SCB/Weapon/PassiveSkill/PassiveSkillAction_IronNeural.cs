/*
 * Heals the owner on its own hits for a while after it is hit. Each "UnitABeatUnitB" message is
 * checked twice. If the buff is running and the owner dealt the hit, it heals recoverHPPerHit
 * while hurtAmount is positive. If the owner is the unit hit, the damage is added to hurtAmount
 * and the timer restarts. Update ends the buff and clears hurtAmount once buffDuration passes.
 */
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
	public class PassiveSkillAction_IronNeural : PassiveSkillActionBase
	{
		[Header("每击回复血量")]
		public int recoverHPPerHit = 3;
		[Header("持续时间")]
		public float buffDuration = 4;

		UnitController owner;
		bool hasBuff;
		bool timerBegin;
		float elapsedTime;
		[Header("是否限制回复血量")]
		[SerializeField] bool LimitRecAmount;
		private float hurtAmount;

		protected override void OnActive(UnitController uc)
		{
			owner = uc;
			Mivador.Share<Mivador.MessageCenter>.shared.Register("UnitABeatUnitB", OnMessage);
		}

		protected override void OnDeactive(UnitController uc)
		{
			owner = null;
			Mivador.Share<Mivador.MessageCenter>.shared.UnRegister("UnitABeatUnitB", OnMessage);
		}

		void OnMessage(object w, object l)
		{
			var param = w as UnitDamageParam;
			if(hasBuff)
			{
				if (param.Source == owner)
				{
					if (hurtAmount > 0)
					{
						owner.CurrentHP += recoverHPPerHit;

						// With the limit on, healing stops once it covers the damage taken: 10
						// damage at 3 per hit heals at 10, 7, 4 and 1, so four hits heal 12.
						if (LimitRecAmount)
						{
							hurtAmount -= recoverHPPerHit;
							hurtAmount = Mathf.Max(0, hurtAmount);
						}

						_skill?.Show(Vector3.zero);
					}
				}
			}

			if (owner.Equals(l))
			{	elapsedTime = 0;
				hurtAmount += param.Damage;
				hasBuff = true;
				timerBegin = true;
				_skill?.StartCD(buffDuration);
			}
		}

		void Update()
		{
			if(timerBegin)
			{
				if(elapsedTime < buffDuration)
				{
					elapsedTime += Time.deltaTime;
				}
				else
				{
					hasBuff = false;
					timerBegin = false;
					hurtAmount = 0;
				}
			}
		}
	}
}
