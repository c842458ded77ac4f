/*
 * Holds when any child condition can trigger, stopping at the first one that does.
 */
namespace NorviLor
{
    public class PassiveConditionOr : PassiveConditionComposite
    {
        public override bool CanTrigger(SeldaVan.UnitController uc)
        {
            foreach (var condition in Conditions)
            {
                if (condition.CanTrigger(uc))
                {
                    return true;
                }
            }

            // An empty list counts as true, as in the And composite; a non-empty list with no
            // passing child gives false.
            if (Conditions.Count > 0)
                return false;

            return true;
        }
    }
}
