/*
 * Defines four gear buffs that each add a fixed fraction to one named unit property on the
 * parent's UnitController when picked up, and subtract the same amount when dropped, so a pick-up
 * followed by a drop-off restores the property. ExtraPercent is a fraction, and Description
 * formats it as a percentage with one decimal, so 0.125 shows as about 12.5%.
 */
using SeldaVan;
using SCBUtility;
using NorviLor;
using System.ComponentModel;
using UnityEngine;
namespace NorviLor
{
    public class GearBuffAttack : BuffProperties
    {
        public float ExtraPercent = 0;
        public override string Description => $"攻击伤害: {ExtraPercent:P1}";

        public override void OnPickUp()
        {
            Parent.UC.AddUnitProperty("IncreaseAllDamage", ExtraPercent);
        }

        /// <summary>
        /// Subtracts the current ExtraPercent, so the field must not change while the buff is held:
        /// if 0.1 is added and the field is then set to 0.2, the drop-off leaves the property 0.1
        /// lower than before.
        /// </summary>
        public override void OnDropOff()
        {
            Parent.UC.AddUnitProperty("IncreaseAllDamage", -ExtraPercent);
        }
    }

    public class GearBuffAttackSpeed : BuffProperties
    {
        public float ExtraPercent = 0;
        public override string Description => $"攻击速度: {ExtraPercent:P1}";

        public override void OnPickUp()
        {
            Parent.UC.AddUnitProperty("IncreaseAttackSpeed", ExtraPercent);
        }

        public override void OnDropOff()
        {
            Parent.UC.AddUnitProperty("IncreaseAttackSpeed", -ExtraPercent);
        }
    }

    public class GearBuffMoveSpeed : BuffProperties
    {
        public float ExtraPercent = 0;
        public override string Description => $"移动速度: {ExtraPercent:P1}";

        public override void OnPickUp()
        {
            Parent.UC.AddUnitProperty("IncreaseMoveSpeed", ExtraPercent);
        }

        public override void OnDropOff()
        {
            Parent.UC.AddUnitProperty("IncreaseMoveSpeed", -ExtraPercent);
        }
    }

    public class GearBuffRollRecovery : BuffProperties
    {
        public float ExtraPercent = 0;
        public override string Description => $"恢复速度: {ExtraPercent:P1}";

        public override void OnPickUp()
        {
            Parent.UC.AddUnitProperty("IncreaseRollIncSpeed", ExtraPercent);
        }

        public override void OnDropOff()
        {
            Parent.UC.AddUnitProperty("IncreaseRollIncSpeed", -ExtraPercent);
        }
    }
}
