/*
 * Spawner with no overrides, registered by UnitMgr as "TestBoss" and loading the prefab
 * "Unit/TestBoss".
 */
using UnitSpawn;
using UnityEngine;

namespace UnitSpawn
{
    public class TestBoss : SpawnUnitBase
    {
    	
    }
}
