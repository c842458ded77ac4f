/*
 * Base for conditions built from a list of child conditions. Active and Deactive run the base hook
 * first and then pass the same unit to each child in list order. The child list is public for
 * configuration.
 */
using System.Collections.Generic;
using SeldaVan;

namespace NorviLor
{
    public abstract class PassiveConditionComposite : PassiveConditionBase
    {
        public List<IPassiveCondition> Conditions = new List<IPassiveCondition>();

        public override void Active(UnitController uc)
        {
            base.Active(uc);
            Conditions.ForEach(e => e.Active(uc));
        }

        public override void Deactive(UnitController uc)
        {
            base.Deactive(uc);
            Conditions.ForEach(e => e.Deactive(uc));
        }
    }
}
