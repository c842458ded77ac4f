/*
 * Behavior Designer shared variable holding a UnitController; the implicit conversion lets a
 * UnitController be assigned wherever a SharedUnitStatus is expected.
 */
using System;
using BehaviorDesigner.Runtime;
using SeldaVan;

namespace Obsolete
{
    public class SharedUnitStatus : SharedVariable<UnitController>
    {
        public static implicit operator SharedUnitStatus(UnitController value)
        {
            return new SharedUnitStatus { Value = value };
        }
    }
}
