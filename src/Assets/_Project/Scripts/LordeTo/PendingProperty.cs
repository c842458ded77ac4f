/*
 * Apply adds a UnitPropBoost of Value under Key, with Icon attached, and keeps it so Cancel
 * removes exactly that boost by Id. Cancel before Apply, or a second Cancel, does nothing.
 */
using SeldaVan;
using UnityEngine;

namespace LordeTo
{
    /// <summary>
    /// 延后生效的单位属性加成 (回收食物的效果)
    /// </summary>
    public class PendingProperty : IPendingProp
    {
        public string Name { get; set; }

        public Sprite Icon;

        public string Key;

        public float Value;

        private UnitPropBoost _boost;

        public void Apply(UnitController uc)
        {
            _boost = UnitPropBoost.Create(uc, Value, false);
            _boost.Icon = Icon;
            uc.AddProperty(Key, _boost);
        }

        public void Cancel(UnitController uc)
        {
            if (_boost != null)
            {
                uc.RemoveProperty(Key, _boost.Id);
                _boost = null;
            }
        }
    }
}
