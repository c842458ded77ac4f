/*
 * Restores restoreAmount HP once when the player damages at least restoreThreshold targets within
 * one attack window. RestoreHP counts PLAYER_DAMAGE_OTHERS messages. Update closes the window
 * about attackGap seconds after it opens, which resets the count and the once-per-window flag.
 */
using Mivador;
using UnityEngine;
using System.Linq;
using SeldaVan;
using UnityEngine.Events;

namespace NorviLor
{
    public class PassiveSkillAction_RestoreHPByMultiAttack : PassiveSkillActionBase
    {
        public int restoreAmount = 10;
        public int restoreThreshold = 4;
        public float attackGap = 0.1f;
		public UnityEvent OnActionTriggered;
        private UnitController owner;
        private int enemyCount;
        private bool inOneAttack;
        private bool hasRestoreHP;
        private float elapsedTime;
        protected override void OnActive(UnitController uc)
        {
            owner = uc;
            //beat
            MessageCenter.shared.Register("PLAYER_DAMAGE_OTHERS", RestoreHP);
        }
        protected override void OnDeactive(UnitController uc)
        {
            MessageCenter.shared.UnRegister("PLAYER_DAMAGE_OTHERS", RestoreHP);
        }

        private void RestoreHP(object w, object l)
        {
			if (!inOneAttack)
			{
				inOneAttack = true;
				enemyCount = 0;
			}
			if (inOneAttack)
			{
				++enemyCount;
				// Example: with a threshold of 4, the fourth damage message in a window heals 10
				// HP, capped at HPMAX. A fifth message in the same window does nothing.
				if (!hasRestoreHP && enemyCount >= restoreThreshold)
				{
					owner.CurrentHP = Mathf.Min(owner.CurrentHP + restoreAmount, owner.HPMAX);
					hasRestoreHP = true;
					OnActionTriggered.Invoke();
                    _skill?.Show(Vector3.zero);
				}
			}
		}
		void Update()
		{
			// elapsedTime runs from the start of the window and later hits do not restart it, so a
			// window lasts about attackGap plus one frame.
			if (inOneAttack)
			{
				if (elapsedTime < attackGap)
				{
					elapsedTime += Time.deltaTime;
					return;
				}
				elapsedTime = 0;
				inOneAttack = false;
				hasRestoreHP = false;
			}
		}
    }
}
