/*
 * On each TOGGLE_SHIELD message, resets the cooldown of every item the owner holds and then shows
 * the skill. The cast expects every entry in AllItems to be an ItemBase; any other type throws
 * InvalidCastException.
 */
using Mivador;
using SeldaVan;
using UnityEngine.Events;

namespace NorviLor
{
    public class PassiveSkillAction_ResetCD : PassiveSkillActionBase
    {
        UnitController owner;

        protected override void OnActive(UnitController uc)
        {
            owner = uc;
            MessageCenter.shared.Register("TOGGLE_SHIELD", ResetCD);
        }
        protected override void OnDeactive(UnitController uc)
        {
            MessageCenter.shared.UnRegister("TOGGLE_SHIELD", ResetCD);
        }

        private void ResetCD(object w, object l)
        {
            foreach (var item in owner.Items.AllItems)
            {
                ((ItemBase)item).ResetCD();
            }
            _skill?.Show(UnityEngine.Vector3.zero);
        }
    }
}
