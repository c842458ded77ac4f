/*
 * Grants a counterattack bonus. Activation remembers the owner and turns on
 * PlayerDuelSystem.FightbackEnabled, and deactivation clears both. While the owner's
 * "PLAYER_DUEL_PURSUE" property is above 0.9, each hit gains the current weapon's DamageMax times
 * multiplier.
 */
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor {
    public class PassiveSkillAction_FightBack : PassiveSkillActionBase, IExtraDamage {
        
        [SerializeField]
        private int multiplier = 2;

        private UnitController owner;

        public ExtraDamageStage Stage {
            get { return ExtraDamageStage.Normal; }
        }

        public int GetExtraDamage(UnitController target, int damage) {
            // The Unity boolean test on owner also fails for a destroyed object, so nothing is
            // added before activation or after deactivation.
            if (owner && owner.GetUnitProperty("PLAYER_DUEL_PURSUE", 0f) > 0.9f) {
                // Example: DamageMax 30 with multiplier 2 adds 60, whatever the incoming damage.
                return (owner.Weapons.CurWeapon() as WeaponBase).DamageMax * multiplier;
            }
            return 0;
        }

        protected override void OnActive(UnitController uc) {
            owner = uc;
            PlayerDuelSystem.FightbackEnabled = true;
        }

        protected override void OnDeactive(UnitController uc) {
            owner = null;
            PlayerDuelSystem.FightbackEnabled = false;
        }
    }
}
