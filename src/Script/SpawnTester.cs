/*
 * On Start, asks UnitMgr to spawn a unit described only by the Inspector's UnitTypeID; every other
 * property keeps its default.
 */
using SeldaVan;
using UnitSpawn;
using UnityEngine;



namespace UnitSpawn
{
    public class SpawnTester : MonoBehaviour
    {
        public string UnitTypeID;
        void Start()
        {
            UnitProperty_Proto Property = new UnitProperty_Proto();
            Property.UnitTypeID = UnitTypeID;

            UnitMgr.shared.SpawnUnit(Property);
        }
    	void Update () 
        {
    		
    	}
    }
}
