/*
 * Asset listing unit prefabs for one category, each with a rank and a spawn count that defaults to
 * one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnitSpawnConfig : ScriptableObject
{
    [Serializable]
    public class UnitReq
    {
        public GameObject Prefab;
        public SeldaVan.UnitRank Rank;
        public int Count = 1;
    }
    public SeldaVan.UnitCategory Category;
    public List<UnitReq> Units;
}
