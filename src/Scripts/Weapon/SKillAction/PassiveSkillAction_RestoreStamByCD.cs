/*
 * Refills roll stamina from item events. When an item's cooldown starts, it adds minRestoreValue
 * capped at RollMax; when an item is used up, it refills to RollMax. Both handlers show the skill
 * and use the controller found in OnActive.
 */
using UnityEngine;
using Mivador;
using SeldaVan;

namespace NorviLor
{
    public class PassiveSkillAction_RestoreStamByCD : PassiveSkillActionBase
    {
        public float minRestoreValue = 1.0f;
        UnitController owner;
        PlayerRollController prc;
        protected override void OnActive(UnitController uc)
        {
            owner = uc;
            if (owner != null)
            {
                prc = owner.gameObject.GetComponent<PlayerRollController>();
            }
            // The message arguments are ignored, so events from every item count.
            MessageCenter.shared.Register(("ITEM_COOL_DOWN_START"), restoreMinStam);
            MessageCenter.shared.Register(("ITEM_USE_UP"), restoreMaxStam);
        }

        protected override void OnDeactive(UnitController uc)
        {
            MessageCenter.shared.UnRegister(("ITEM_COOL_DOWN_START"), restoreMinStam);
            MessageCenter.shared.UnRegister(("ITEM_USE_UP"), restoreMaxStam);
        }

        private void restoreMinStam(object w, object l)
        {
            _skill?.Show(Vector3.zero);
            // Example: with a max of 3 and minRestoreValue 1, a count of 1.5 becomes 2.5, and 2.5
            // becomes 3.
            prc.CurRollCount = Mathf.Min(prc.CurRollCount + minRestoreValue, prc.RollMax);

        }
        private void restoreMaxStam(object w, object l)
        {
            _skill?.Show(Vector3.zero);
            prc.CurRollCount = prc.RollMax;

        }
    }
}
