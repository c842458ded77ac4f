using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    /// <summary>
    /// 可被单位持有的东西 (武器, 道具), buff 通过它找到持有者
    /// </summary>
    public interface IOwnable
    {
        UnitController UC { get; }

        Sprite Icon { get; }
    }
}
