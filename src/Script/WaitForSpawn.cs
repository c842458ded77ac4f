/*
 * Provides a coroutine yield instruction that starts a spawn through UnitMgr and keeps waiting
 * until the spawn callback fires, and the fallback spawner SpawnDefault.
 */
using UnityEngine;
using SeldaVan;
using UnitSpawn;
using Mivador;
namespace UnitSpawn
{
    public class WaitForSpawnUnit : CustomYieldInstruction
    {
        /// <summary>
        /// Static and shared by every wait, so it should be read right after the yield, before
        /// another spawn completes.
        /// </summary>
        public static GameObject LastCreate;

        private bool _Running = true;
        public WaitForSpawnUnit(UnitProperty_Proto unitProperty)
        {
            _Running = true;
            UnitMgr.shared.SpawnUnit(unitProperty,(go)=>
            {
                LastCreate = go;
                _Running = false;
            });
        }
        public override bool keepWaiting
        {
            get
            {
                return _Running;
            }
        }
    }

    public class SpawnDefault : SpawnUnitBase
    {
        public override GameObject SpawnUnit(int unitInstanceID, UnitProperty_Proto unitPropertiy = null)
        {
            // Takes the type ID from UnitMgr.LastUnitTypeID before loading, so it spawns whichever
            // unregistered ID UnitMgr last fell back on.
            base._UnitTypeID = UnitMgr.shared.LastUnitTypeID;
            return base.SpawnUnit(unitInstanceID, unitPropertiy);
        }
    }
}
