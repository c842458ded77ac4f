/*
 * Returns the unit list for a room index from an ordered array of spawn configurations.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LordeTo
{
    public class R1UnitSpawner : MonoBehaviour, IUnitSpawner
    {
        [SerializeField] protected UnitSpawnConfig[] configurations;
        [SerializeField] bool ResetRoomIndexOnLoad = true;

        public virtual List<UnitSpawnConfig.UnitReq> GetUnitRequirement(int index)
        {
            if (configurations.Length == 0)
                return new List<UnitSpawnConfig.UnitReq>();

            // Out-of-range indices clamp to the ends: with 3 configs, index 7 uses
            // configurations[2] and -1 uses configurations[0].
            var rounds = Mathf.Clamp(index, 0, configurations.Length - 1);
            return  configurations[rounds].Units;
        }
    } //class R1UnitSpawner
} //namespace LordeTo
