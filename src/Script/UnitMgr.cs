/*
 * Central unit registry and spawner. On instance creation it finds each concrete ISpawnUnit class
 * in the executing assembly and indexes one instance of each by its UnitTypeID. SpawnUnit assigns
 * an instance ID, schedules creation through GameNetWorkMgr and sends a spawn action, and
 * scheduled spawns store their GameObject under that ID. The stored objects serve GetUnit,
 * GetAllUnits and KillUnit. IsEnabled gates lookups, and Reset clears the stored units and fake
 * players.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.Linq;
using Mivador;
using SeldaVan;
using UnitSpawn;
namespace UnitSpawn
{
    /// <summary>
    /// Unit生成管理器
    /// </summary>
    public sealed class UnitMgr : Singleton<UnitMgr>
    {
        /// <summary>
        /// 储存所有实现ISpawnUnit的实例
        /// KEY为类名
        /// </summary>
        private Dictionary<string, ISpawnUnit> _dictSpawnUnitHandler;
        public ReplaceUnit OnUnitReplaced;
        /// <summary>
        /// 默认Unit生成器
        /// </summary>
        private ISpawnUnit _defaultSpawnUnitHandler = new SpawnDefault();
        /// <summary>
        /// 在SpawnUnitMgr中剔除重复的实例
        /// </summary>
        private Dictionary<int, GameObject> _dictUnits = new Dictionary<int, GameObject>();
        /// <summary>
        /// 开关
        /// </summary>
        public bool IsEnabled = true;
        /// <summary>
        /// 特殊Gameobject存储
        /// KEY为名称
        /// </summary>
        public readonly Dictionary<string, GameObject> DictSpecialGameobjct = new Dictionary<string, GameObject>();
        /// <summary>
        /// 伪玩家
        /// </summary>
        public readonly List<GameObject> FakePlayers = new List<GameObject>();

        /// <summary>
        /// GetAllEnemies scans this list, not the instance-ID registry, so only controllers added
        /// here are considered.
        /// </summary>
        public List<UnitController> ListMyClientUnit =new List<UnitController>();
        /// <summary>
        /// 防止New出来
        /// </summary>
        private UnitMgr()
        {
            
        }

        /// <summary>
        /// 在初始化UnitMgr实例后初始化
        /// </summary>
        protected override void InitDataAfterInstance()
        {
            // GetInterfaces includes inherited interfaces, so every concrete subclass of
            // SpawnUnitBase qualifies, SpawnDefault included. Activator.CreateInstance needs a
            // public parameterless constructor and throws without one.
            Type it = typeof(ISpawnUnit);
            this._dictSpawnUnitHandler = Assembly.GetExecutingAssembly().GetTypes().Where(m => 
            {
                return m.GetInterfaces().Contains(it) && m.IsClass && !m.IsAbstract;
            })
                .Select(m => 
                {
                    // Despite the anonymous k, keys come from each instance's UnitTypeID, which
                    // for SpawnUnitBase subclasses is the class name unless _UnitTypeID is set.
                    // Two handlers with the same ID make ToDictionary throw ArgumentException.
                    return new { k = m.Name, v = Activator.CreateInstance(m) as ISpawnUnit };
                }).Where(m => m.v != null).ToDictionary(k => k.v.UnitTypeID, v => v.v) ?? new Dictionary<string, ISpawnUnit>();
        }

        /// <summary>
        /// 通过UnitTypeID获取对应的ISpawnUnit实例
        /// </summary>
        /// <param name="unitTypeID"></param>
        /// <returns></returns>
        private ISpawnUnit GetSpawnUnitHandler(string unitTypeID)
        {
            ISpawnUnit handler = null;
            // For an unregistered ID such as "Slime", SpawnDefault is used and LastUnitTypeID
            // becomes "Slime". SpawnDefault reads it to load "Unit/Slime", so this assignment must
            // come right before the handler's SpawnUnit call.
            if (!this._dictSpawnUnitHandler.TryGetValue(unitTypeID, out handler))
            {
                Logging.LogWarning("<Spawn Unit Manager : default handler is used to create unit. unitTypeID is {0}>", unitTypeID);
                handler = this._defaultSpawnUnitHandler;
                LastUnitTypeID = unitTypeID;
            }
            return handler;
        }

        /// <summary>
        /// Changed only on the fallback path, so it keeps the most recent unregistered type ID.
        /// </summary>
        public string LastUnitTypeID { get; private set; }

        /// <summary>
        /// 重置instance
        /// </summary>
        public void Reset()
        {
            // The handler table, ListMyClientUnit, DictSpecialGameobjct and IsEnabled are left
            // unchanged.
            this._dictUnits.Clear();
            this.FakePlayers.Clear();
        }
        public void AddUnitToDict(int unitInstanceID, GameObject go)
        {
            // A null GameObject is ignored. Otherwise any entry with the same ID is overwritten,
            // and the controller's UnitInstanceID is set to match the key.
            if (go != null)
            {
                UnitController uc = go.GetComponent<UnitController>();
                if (uc != null)
                {
                    uc.UnitInstanceID = unitInstanceID;
                }
                this._dictUnits[unitInstanceID] = go;
            }
        }
        /// <summary>
        /// 根据UnitInstanceID查找对应的GameObject
        /// </summary>
        /// <param name="unitInstanceID"></param>
        /// <returns></returns>
        public GameObject GetUnit(int unitInstanceID)
        {
            GameObject go = null;
            // While disabled, every lookup returns null, even for registered units.
            if (this.IsEnabled)
            {
                this._dictUnits.TryGetValue(unitInstanceID, out go);
            }
            return go;
        }

        /// <summary>
        /// 获取所有生成的Unit
        /// </summary>
        /// <returns></returns>
        public List<GameObject> GetAllUnits(bool IncludePlayers = false)
        {
            List<GameObject> r = new List<GameObject>();
            if (!this.IsEnabled)
            {
                return r;
            }

            // IDs below EnemyUnitIDOrigin count as players and are skipped unless IncludePlayers
            // is set. With an origin of 100, ID 3 is skipped and ID 150 is kept.
            int limitPlayerID = UnitInstanceIDMgr.shared.EnemyUnitIDOrigin;
            foreach (var kv in this._dictUnits)
            {
                if (IncludePlayers || kv.Key >= limitPlayerID)
                {
                    // Unity's == null also catches destroyed objects; such entries are skipped
                    // here but stay in the dictionary.
                    if (kv.Value == null)
                    {
                        continue;
                    }
                    r.Add(kv.Value);
                }
            }
            return r;
        }

        public List<UnitController> GetAllEnemies(Func<UnitController, bool> filter = null)
        {
            var units = ListMyClientUnit;
            var r = new List<UnitController>(units.Count);
            // NameToLayer returns -1 for an undefined layer, in which case no unit passes the
            // layer check.
            int layerEnemyUnit = LayerMask.NameToLayer("EnemyUnit");
            foreach (var uc in units)
            {
                if (uc == null)
                {
                    continue;
                }
                if(!uc.Alive)
                {
                    continue;
                }
                if (uc.gameObject.layer != layerEnemyUnit)
                {
                    continue;
                }
                // Units tagged with the special property "non_unit" never count as enemies.
                if (uc.SpecialProperties.Contains("non_unit"))
                {
                    continue;
                }
                // A null filter accepts every living enemy-layer unit that reached this point.
                if (filter == null || filter(uc))
                {
                    r.Add(uc);
                }
            }

            return r;
        }

        /// <summary>
        /// 产生Unit
        /// </summary>
        /// <param name="unitProperty"></param>
        /// <returns></returns>
        public void SpawnUnit(UnitProperty_Proto unitProperty, Action<GameObject> callback = null)
        {
            // Invalid input still completes the callback, synchronously and with null, so a waiter
            // is not left pending.
            if (unitProperty == null || string.IsNullOrEmpty(unitProperty.UnitTypeID))
            {
                if (callback != null)
                {
                    callback.Invoke(null);
                }
                return;
            }
            GameObject go = null;
            // The ID is generated before scheduling, so the scheduled creation and the sent action
            // carry the same instance ID.
            unitProperty.UnitInstanceID = UnitInstanceIDMgr.shared.GenerateUnitID();
            // SpawnUnit returns nothing, so the callback passed here is the only way the caller
            // receives the spawned object.
            GameNetWorkMgr.shared.ExecuteAtTime(GameNetWorkMgr.shared.SuggestExecuteTime, () =>
            {
                go = GetSpawnUnitHandler(unitProperty.UnitTypeID).SpawnUnit(unitProperty.UnitInstanceID, unitProperty);
                this.AddUnitToDict(unitProperty.UnitInstanceID, go);
                if (callback != null)
                {
                    callback.Invoke(go);
                }
            });

            // The spawn is also sent as GameAction_0101_SpawnUnit, with the same property
            // (including the new ID) and the suggested execute time.
            GameAction_0101_SpawnUnit action = new GameAction_0101_SpawnUnit();
            action.UnitProperty = unitProperty;
            action.ExecuteTime = GameNetWorkMgr.shared.SuggestExecuteTime;
            action.Send();
        }

        public GameObject SpawnUnitOnClient(UnitProperty_Proto unitProperty, int suggestExecuteTime)
        {
            // Unlike SpawnUnit, this keeps the instance ID already in unitProperty and sends no
            // action.
            if (unitProperty == null || string.IsNullOrEmpty(unitProperty.UnitTypeID))
            {
                return null;
            }
            GameObject go = null;
            GameNetWorkMgr.shared.ExecuteAtTime(suggestExecuteTime, () =>
            {
                go = GetSpawnUnitHandler(unitProperty.UnitTypeID).SpawnUnit(unitProperty.UnitInstanceID, unitProperty);
                this.AddUnitToDict(unitProperty.UnitInstanceID, go);
            });
            // go holds the object only if the scheduled lambda has run by the time ExecuteAtTime
            // returns; otherwise null is returned.
            return go;
        }

        public GameObject SpawnUnitLocal(UnitProperty_Proto unitProperty)
        {
            if (unitProperty == null || string.IsNullOrEmpty(unitProperty.UnitTypeID))
            {
                return null;
            }
            // Creates the unit at once, with no scheduling, no network action and no registry
            // entry, so GetUnit will not find it.
            GameObject go = GetSpawnUnitHandler(unitProperty.UnitTypeID).SpawnUnit(unitProperty.UnitInstanceID, unitProperty);
            return go;
        }
        /// <summary>
        /// 销毁Unit
        /// </summary>
        /// <param name="unitInstanceID"></param>
        public bool KillUnit(int unitInstanceID)
        {
            // Only registered IDs send the kill action and kill locally; any other ID does
            // nothing.
            if (this._dictUnits.ContainsKey(unitInstanceID))
            {
                GameAction_0102_KillUnit action = new GameAction_0102_KillUnit();
                action.UnitInstanceID = unitInstanceID;
                action.Send();

                this.KillUnitLocal(unitInstanceID);
            }
            return false;
        }

        public bool KillUnitLocal(int unitInstanceID)
        {
            if (this._dictUnits.ContainsKey(unitInstanceID))
            {
                // The unit is killed by setting its controller's CurrentHP to 0. The GameObject is
                // not destroyed here; it is only dropped from the registry.
                UnitController unitController = this._dictUnits[unitInstanceID].GetComponent<UnitController>();
                if (unitController)
                {
                    unitController.CurrentHP = 0;
                }
                this._dictUnits.Remove(unitInstanceID);
            }
            return false;
        }
    }
}
