/*
 * Shared spawner logic. It loads the prefab at "Unit/" plus UnitTypeID from Resources and
 * instantiates it. When a property is supplied, it also applies the property's position and scale
 * and sets the controller's instance ID.
 */
using UnityEngine;
using SeldaVan;

namespace UnitSpawn
{
    /// <summary>
    /// Unit生成器基类
    /// 实际Unit生成器需要继承这个基类
    /// </summary>
    public abstract class SpawnUnitBase : ISpawnUnit
    {
        /// <summary>
        /// 资源路径前缀
        /// </summary>
        protected string _ResourcesPath = "Unit/";
        protected string _UnitTypeID;
        public virtual string UnitTypeID
        {
            get
            {
                // An empty or null _UnitTypeID falls back to the runtime class name, so TestBoss
                // loads "Unit/TestBoss".
                if (!string.IsNullOrEmpty(this._UnitTypeID))
                {
                    return this._UnitTypeID;
                }
                return this.GetType().Name;
            }
        }
        public virtual GameObject SpawnUnit(int unitInstanceID, UnitProperty_Proto unitProperty = null)
        {
            GameObject ret = null;
            GameObject prefab = Resources.Load(this._ResourcesPath + this.UnitTypeID) as GameObject;
            // A missing prefab, or a resource that is not a GameObject, leaves ret null, and null
            // is returned.
            if (prefab != null)
            {
                ret = GameObject.Instantiate(prefab) as GameObject;
            }
            // Without a property, the instance keeps the prefab's transform and its instance ID is
            // not set here.
            if (unitProperty != null && ret != null)
            {
                ret.transform.position = unitProperty.Position;
                ret.transform.localScale = unitProperty.LocalScale;
                var unitController = ret.GetComponent<UnitController>();
                if(unitController!=null)
                {
                    unitController.UnitInstanceID = unitInstanceID;
                }
            }
            return ret;
        }
    }
}
