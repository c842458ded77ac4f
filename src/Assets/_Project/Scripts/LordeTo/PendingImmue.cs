/*
 * Grants immunity to one buff type by appending it to the unit's BuffMgr.Immune list. Cancel
 * removes only the last matching entry, so another entry for the same type stays.
 */
using SeldaVan;

namespace LordeTo
{
    /// <summary>
    /// 延后生效的元素免疫 (回收食物的效果)
    /// </summary>
    public class PendingImmue : IPendingProp
    {
        public string Name { get; set; }

        public BuffMgr.BuffEnum Buff;

        public void Apply(UnitController uc)
        {
            uc.TheBuffMgr.Immune.Add(Buff);
        }

        public void Cancel(UnitController uc)
        {
            var index = uc.TheBuffMgr.Immune.LastIndexOf(Buff);
            if (index >= 0)
            {
                uc.TheBuffMgr.Immune.RemoveAt(index);
            }
        }
    }
}
