/*
 * Two-handed sword that can raise the damage of one hit during a duel pursuit and optionally
 * knocks the target back. The boost is set before the base hit handler and reset to 1 right after
 * it, so it lasts only for that call.
 */
using UnityEngine;
using SeldaVan;
using System;

namespace NorviLor
{
    public class WeaponTwoHandSword : WeaponBase
    {
        private float tempBoost = 1.0f;
        protected override float TemporaryBoost { get { return tempBoost; } }

        [SerializeField]
        private string[] hitSounds;

        public bool knockBack = false;
     
        public override void OnHitTarget(UnitController targetUC, GameObject source)
        {
            if (UC.GetUnitProperty("PLAYER_DUEL_PURSUE", 0) > 0.5f)
            {
                const int probability = 20;
                int fightbackDamageOdds = 1;
                if (PlayerDuelSystem.FightbackExtraDamage)
                {
                    // There is a 20 percent chance of the maximum fightback value and an 80
                    // percent chance of the minimum. Without FightbackExtraDamage the multiplier
                    // stays 1.
                    fightbackDamageOdds = UnityEngine.Random.value < (float)probability / 100 ? PlayerDuelSystem.FightbackMaxDamage : PlayerDuelSystem.FightbackMinDamage;
                }
                tempBoost = fightbackDamageOdds;
            }

            base.OnHitTarget(targetUC, source);
            tempBoost = 1.0f;

            var index = Mathf.RoundToInt(Mgr.UC.GetUnitProperty("PLAYER_ATTACK_INDEX", 0));
            // Clamped so that indices outside the array still map to the first or last sound.
            index = Mathf.Clamp(index, 1, hitSounds.Length);
            PostHitEvent(hitSounds[index - 1], source);

            if (knockBack)
            {
                KnockBackUnit.KnockBack(source, targetUC, 0.5f, 0.1f, false);
            }
        }
    }
}
