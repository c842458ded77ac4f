/*
 * Whenever a BeginRoll message arrives, removes the configured Buff from the owner if the owner's
 * buff manager reports it present. The message arguments are not inspected, so any roll broadcast
 * triggers the check.
 */
using Mivador;
using SeldaVan;
using UnityEngine.Events;

namespace NorviLor
{
    public class PassiveSkillAction_RemoveBuff : PassiveSkillActionBase
    {
        public BuffMgr.BuffEnum Buff;

        UnitController owner;

        protected override void OnActive(UnitController uc)
        {
            owner = uc;
            MessageCenter.shared.Register("BeginRoll", OnMessage);
        }
        protected override void OnDeactive(UnitController uc)
        {
            MessageCenter.shared.UnRegister("BeginRoll", OnMessage);
        }

        void OnMessage(object w, object l)
        {
            if (owner.TheBuffMgr.HasBuffType(Buff) != 0)
            {
                owner.TheBuffMgr.RemoveBuff(Buff);
            }
        }
    }
}
