/*
 * Shortens one chosen buff on the owner each time a "UnitABeatUnitB" message names the owner as
 * its second argument. OnActive stores the owner and subscribes to the message, and OnDeactive
 * unsubscribes.
 */
using SeldaVan;

namespace NorviLor
{
    public class PassiveSkillAction_ChangeBuffDuration : PassiveSkillActionBase
    {
        public BuffMgr.BuffEnum Buff;
        public float ReducePercent = 0.3f;

        private UnitController owner;

        protected override void OnActive(UnitController uc)
        {
            owner = uc;

            Mivador.Share<Mivador.MessageCenter>.shared.Register("UnitABeatUnitB", OnMessage);
        }

        protected override void OnDeactive(UnitController uc)
        {
            Mivador.Share<Mivador.MessageCenter>.shared.UnRegister("UnitABeatUnitB", OnMessage);
        }

        private void OnMessage(object w, object l)
        {
            if (l.Equals(owner))
            {
                IBuff buff;
                // A nonzero result means the buff was found and written to buff. Only
                // BuffProperties instances are changed here.
                if (owner.TheBuffMgr.HasBuffType(Buff, out buff) != 0)
                {
                    if(buff is BuffProperties)
                    {
                        BuffProperties prop = buff as BuffProperties;
                        // The cut compounds with each message. With ReducePercent 0.3, a 10 s
                        // duration becomes 7 s, then 4.9 s.
                        prop.Duration -= prop.Duration * ReducePercent;
                    }
                }
            }
        }
    }
}
