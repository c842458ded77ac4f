/*
 * Triggers the actions whenever UnitABeatUnitB names the owning unit as its l argument; the value
 * in w is not examined.
 */
using Mivador;
using SeldaVan;

namespace NorviLor
{
    public class EventPlayerReceiveDamage : PassiveSkillMonitorBase
    {
        protected override void OnActive(UnitController uc)
        {
            Share<MessageCenter>.shared.Register(this);
        }

        protected override void OnDeactive(UnitController uc)
        {
            Share<MessageCenter>.shared.UnRegister(this);
        }

        [OnMessage("UnitABeatUnitB")]
        void OnMsg(object w, object l)
        {
            if (_UC.Equals(l))
            {
                TriggerActions();
            }
        }
    }
}
