/*
 * Asset data for items a seller can offer: for each entry, its prefab, the levels it appears in, a
 * relative pick weight and whether it starts unlocked.
 */
using System;
using UnityEngine;

namespace LordeTo
{
    public class SalesConfig : ScriptableObject
    {
        [Serializable]
        public class SalesItem
        {
            public string Name;
            public GameObject Prefab;
            public int[] Levels;
            public float Weight;
            public bool Unlocked;
        }
        public SalesItem[] Configs;
    }
}
