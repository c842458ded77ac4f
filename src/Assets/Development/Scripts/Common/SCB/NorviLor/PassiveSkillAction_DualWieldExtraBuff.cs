/*
 * While active, watches the owner's "PLAYER_ATTACK_INDEX" messages. When the reported index is 5
 * and the dual-wielding group is active, it copies that group's last accumulation into the static
 * WeaponBase.ExtraBuffProbability. Any other attack by the owner, and OnDeactive, set the value
 * back to 0.
 */
using Mivador;
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillAction_DualWieldExtraBuff : PassiveSkillActionBase
    {
        private UnitController owner;

        protected override void OnActive(UnitController uc)
        {
            owner = uc;
            Share<MessageCenter>.shared.Register("PLAYER_ATTACK_INDEX", OnAccumAttack);
        }

        protected override void OnDeactive(UnitController uc)
        {
            WeaponBase.ExtraBuffProbability = 0;
            Share<MessageCenter>.shared.UnRegister("PLAYER_ATTACK_INDEX", OnAccumAttack);
        }

        private void OnAccumAttack(object w, object l)
        {
            // Compares the message's second argument with the owner's instance id rather than the
            // controller. Messages about other units, and any before OnActive, are ignored.
            if(!(owner != null && owner.UnitInstanceID.Equals(l)))
            {
                return;
            }

            var player = owner.ActionMgr.ActiveActionCategory as PlayerDualWieldingActionGroup;
            if(player != null)
            {
                if(5.Equals(w))
                {
                    WeaponBase.ExtraBuffProbability = player.LastAccumulation;
                    return;
                }
            }

            // Also reached when the group is inactive, so the probability lasts only until the
            // owner's next reported attack.
            WeaponBase.ExtraBuffProbability = 0;
        }
    }
}
