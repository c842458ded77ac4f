/*
 * Thorn stone that only the player can wear down. Each hit from a unit with the Player property is
 * counted. Earlier hits keep at least 1 HP and spawn a hit effect, and the DestroyCount-th hit
 * sets HP to zero. Its death effect is created only when the attacker's last action is cut.
 */
using SCBUtility;
using UnityEngine;

namespace SeldaVan
{
	public class RobotQThornStoneHit : StoneHit
    {
        public int DestroyCount = 3;

		public GameObject RobotQThornPlayerHitEffect;

        private int _destroyCount = 0;

        protected override void DamagePatch(GameObject damageSource)
		{
			UnitController uc = damageSource.GetComponentInParent<UnitController>();
			if (uc == null)
				return;

			// Damage from units without the Player property is neither counted nor adjusted here.
			if (uc.SpecialProperties.Contains("Player"))
			{
                // With DestroyCount 3, hits one and two leave HP at least 1 and the third sets it
                // to 0. The counter is never reset.
                if (++_destroyCount >= DestroyCount)
                {
                    _uc.CurrentHP = 0;
                }
                else
                {
                    // Raises HP back to 1 if the hit had dropped it lower, so counted hits before
                    // the last cannot kill the stone.
                    _uc.CurrentHP = Mathf.Max(1, _uc.CurrentHP);
                    if (RobotQThornPlayerHitEffect != null)
                    {
                        var fx = Instantiate(RobotQThornPlayerHitEffect);
                        fx.transform.position = transform.position + Offset;
                        fx.SetActive(true);
                    }
                }

			}
		}

		protected override bool CanCreateDeathPrefabEffect(UnitController ucAttacker)
		{
			if (ucAttacker != null && ucAttacker.ActionMgr != null && ucAttacker.ActionMgr.ActiveActionCategory != null && ucAttacker.ActionMgr.ActiveActionCategory.LastAction == "cut")
			{
				return true;
			}
			return false;
		}
	}
}
