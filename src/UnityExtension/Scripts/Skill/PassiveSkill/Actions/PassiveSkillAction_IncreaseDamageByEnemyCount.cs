/*
 * Adds a flat damage ratio when the number of enemies near the owner meets a condition. Each
 * GetRatio call counts units on enemyMask within detectRadius using the detector created at
 * activation. It then compares that count with enemyCountThreshold.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor {
    public class PassiveSkillAction_IncreaseDamageByEnemyCount : PassiveSkillActionBase, IIncreaseDamage {

        public float damageIncreaseFactor = 0.25f;

        public int enemyCountThreshold = 1;

        public LayerMask enemyMask;

        public float detectRadius = 10.0f;

        public CompareCondition condition;
        

        private UnitController owner;
        private DetectAroundEnemy detector;

        protected override void OnActive(UnitController uc) {
            owner = uc;
            detector = new DetectAroundEnemy();
        }

        private bool CompareEnemyCount(int enemyAround) {
            // Example with threshold 1: GREATER gives the bonus for 2 or more enemies, LESS only
            // for 0, and EQUAL only for exactly 1. Any other condition value gives none.
            switch (condition) {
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

        public float GetRatio(UnitController target) {
            float extraRatio = 0f;
            // Enemies are counted around the owner's position, not around the target passed in.
            var enemyAround = detector.DetectEnemyAroundTarget(owner.gameObject.transform.position, detectRadius, enemyMask);
            if (CompareEnemyCount(enemyAround)) {
                extraRatio = damageIncreaseFactor;
            }
            return extraRatio;
        }
    }
}
