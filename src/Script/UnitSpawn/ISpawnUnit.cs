using UnityEngine;

namespace UnitSpawn
{
    /// <summary>
    /// Unit生成器, UnitMgr 按 UnitTypeID 查找
    /// </summary>
    public interface ISpawnUnit
    {
        string UnitTypeID { get; }

        GameObject SpawnUnit(int unitInstanceID, UnitProperty_Proto unitProperty = null);
    }
}
