/*
 * Adds to the static bomb radius bonus while active and shows the skill whenever a bomb is
 * released.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillAction_ExpandBombRadius : PassiveSkillActionBase
    {
        public float radiusModifer = 5f;

        protected override void OnActive(UnitController uc)
        {
            // Adds and subtracts rather than overwriting, so several such skills stack and each
            // removes only its own share.
            BombExtraProperties.radiusModifier += radiusModifer;
            BombExtraProperties.OnBombReleased += ShowUI;
        }

        protected override void OnDeactive(UnitController uc)
        {
            BombExtraProperties.radiusModifier -= radiusModifer;
            BombExtraProperties.OnBombReleased -= ShowUI;
        }

        private void ShowUI()
        {
            _skill?.Show(Vector3.zero);
        }
    }
}
