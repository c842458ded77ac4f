/*
 * ScriptableObject asset that pairs a unit category with an array of serialisable entries, each
 * linking a rank to a prefab.
 */
using UnityEngine;

namespace SeldaVan
{
    public class UnitConfig : ScriptableObject
    {
        [System.Serializable]
        public class Config
        {
            public UnitRank Rank;
            public GameObject Prefab;
        }
        public UnitCategory Category;
        public Config[] Units;
    }
}
