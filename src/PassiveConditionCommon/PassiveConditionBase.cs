/*
 * Default passive condition. Init stores the unit, CanTrigger returns false, and Active and
 * Deactive do nothing, so subclasses override only what they need.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public abstract class PassiveConditionBase : MonoBehaviour, IPassiveCondition
    {
        protected UnitController _UC;

        public virtual void Init(UnitController uc)
        {
            _UC = uc;
        }

        public virtual bool CanTrigger(UnitController uc)
        {
            return false;
        }

        public virtual void Active(UnitController uc)
        {
        }

        public virtual void Deactive(UnitController uc)
        {
        }
    }
}
