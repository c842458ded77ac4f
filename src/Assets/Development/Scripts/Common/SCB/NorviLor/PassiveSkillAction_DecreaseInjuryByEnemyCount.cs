/*
 * Lowers the damage the owner takes when the number of enemies near it passes a configurable
 * comparison. "UnitAWillBeatUnitB" is sent before a hit, and if the owner is the second argument
 * and the count passes, it sets the owner's damageDecreaseFactor. "UnitABeatUnitB" is sent
 * afterwards and puts the factor back to 1. The two messages together bracket a single hit.
 */
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillAction_DecreaseInjuryByEnemyCount : PassiveSkillActionBase
    {
        public float damageDecreaseFactor = 0.25f;
        public int enemyCountThreshold = 1;
        public float detectRadius = 10;
        public LayerMask enemyMask;
        public CompareCondition condition;

        private UnitController owner;
        private DetectAroundEnemy detector;

        protected override void OnActive(UnitController uc)
        {
            owner = uc;

            detector = new DetectAroundEnemy();
            Share<MessageCenter>.shared.Register("UnitAWillBeatUnitB", DecreaseDamage);
            Share<MessageCenter>.shared.Register("UnitABeatUnitB", RecoverDamage);
        }

        protected override void OnDeactive(UnitController uc)
        {
            Share<MessageCenter>.shared.UnRegister("UnitAWillBeatUnitB", DecreaseDamage);
            Share<MessageCenter>.shared.UnRegister("UnitABeatUnitB", RecoverDamage);
        }

        private void DecreaseDamage(object w, object l)
        {
            // The enemy scan runs on every message, including hits on other units, because it
            // comes before the owner check.
            var enemyAround = detector.DetectEnemyAroundTarget(owner.transform.position, detectRadius, enemyMask);
            if (owner.Equals(l) && compareEnemyCount(enemyAround))
            {
                // Stores the remaining multiplier, not the reduction: the default 0.25 stores
                // 0.75.
                owner.damageDecreaseFactor = (1 - damageDecreaseFactor);
                _skill?.Show(Vector3.zero);
            }
        }

        /// <summary>
        /// GREATER with threshold 1 needs at least 2 enemies. Any other enum value returns false,
        /// so the reduction never applies.
        /// </summary>
        private bool compareEnemyCount(int enemyAround)
        {
            switch (condition)
            {
                case CompareCondition.LESS:
                    return enemyAround < enemyCountThreshold;
                case CompareCondition.EQUAL:
                    return enemyAround == enemyCountThreshold;
                case CompareCondition.GREATER:
                    return enemyAround > enemyCountThreshold;
                default:
                    return false;
            }
        }

        private void RecoverDamage(object w, object l)
        {
            // Resets whether or not a reduction was applied before the hit.
            if (owner.Equals(l))
            {
                owner.damageDecreaseFactor = 1;
            }
        }
    }
}
