/*
 * Composite condition that holds only when every child can trigger. It stops at the first failing
 * child, and with no children it returns true.
 */
namespace NorviLor
{
    public class PassiveConditionAnd : PassiveConditionComposite
    {
        public override bool CanTrigger(SeldaVan.UnitController uc)
        {
            foreach (var condition in Conditions)
            {
                if (!condition.CanTrigger(uc))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
