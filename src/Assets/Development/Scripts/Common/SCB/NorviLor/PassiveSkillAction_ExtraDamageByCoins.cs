/*
 * Adds damage in proportion to the owner's coins: each full coinCount coins adds damagePercent,
 * capped at maxPercent. GetExtraDamage computes the bonus per hit from the wallet found in
 * OnActive. A coroutine on the shared CoroutineUtil keeps the skill's displayed percentage in step
 * with the coin total until OnDeactive stops it.
 */
using System.Collections;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillAction_ExtraDamageByCoins : PassiveSkillActionBase, IExtraDamage
    {
        [SerializeField]
        private float damagePercent = 0.05f;

        [SerializeField]
        private float maxPercent = 1.25f;

        [SerializeField]
        private int coinCount = 0;

        public ExtraDamageStage Stage
        {
            get
            {
                return ExtraDamageStage.Normal;
            }
        }

        private PlayerWallet wallet;
        private int times = 0;

        private Coroutine current_text_updater = null;
        protected IEnumerator CoTextUpdater()
        {
            // Waits one frame before the first wallet read.
            yield return null;

            // Integer division counts whole steps only: 130 coins with coinCount 50 is 2 steps.
            times = wallet.Coins / coinCount;
            int last_times = times;
            _skill?.SetPercent(Mathf.Clamp(damagePercent * times, 0.0f, maxPercent));

            while(true)
            {
                if(wallet == null)
                {
                    yield break;
                }

                times = wallet.Coins / coinCount;

                // Pushes the percentage only when the step count changes, not on every frame.
                if(last_times != times)
                {
                    _skill?.SetPercent(Mathf.Clamp(damagePercent * times, 0.0f, maxPercent));
                    last_times = times;
                }

                yield return null;
            }
        }

        public int GetExtraDamage(SeldaVan.UnitController target, int current_damage)
        {
            float percent = 0.0f;

            times = wallet.Coins / coinCount;
            if (times > 0)
            {
                // With the defaults, 2 steps give 0.1. 30 steps would give 1.5, but the clamp
                // holds it at 1.25.
                percent = Mathf.Clamp(damagePercent * times, 0.0f, maxPercent);
                _skill?.Show(Vector3.zero);
            }

            // The bonus is a share of the current damage: 0.1 of 84 is 8.4, rounded to 8.
            return Mathf.RoundToInt(current_damage * percent);
        }

        protected override void OnActive(SeldaVan.UnitController uc)
        {
            wallet = uc.GetComponent<PlayerWallet>();
            current_text_updater = Mivador.Singleton<Mivador.CoroutineUtil>.shared.StartCoroutine(CoTextUpdater());
        }

        protected override void OnDeactive(SeldaVan.UnitController uc)
        {
            if(current_text_updater != null)
            {
                Mivador.Singleton<Mivador.CoroutineUtil>.shared.StopCoroutine(current_text_updater);
            }

            // A null wallet also ends the coroutine loop at its null check if that loop is still
            // running.
            wallet = null;
        }
    }
}
