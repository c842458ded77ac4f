/*
 * Builds a shield from the inspector values and adds it to the unit's shield manager when the
 * skill activates. On deactivation it removes that shield again by ShieldID.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
	public class PassiveSkillAction_Shield : PassiveSkillActionSimpleBase
    {
		public string ShieldID;
		[Header("<=0 表示永久护盾")]
		public float Duration;
		public int DefencePoint;

		protected override void OnActive(UnitController uc)
		{
			var shield = new ShieldBase();
			shield.ID = ShieldID;
			if (Duration > 0f)
			{
				shield.Duration = Duration;
				shield.Permanent = false;
			}
			else
			{
				shield.Permanent = true;
			}
			// Init runs after ID, duration and DP are set, so it sees the final values.
			shield.DP = DefencePoint;
			shield.Init();
			uc.TheShieldMgr.AddShield(shield);
		}

		protected override void OnDeactive(UnitController uc)
		{
			// Removal goes by ID alone, so ShieldID must match the value used when the shield was
			// added.
			uc.TheShieldMgr.RemoveShield(ShieldID, true);
		}
	}
}
