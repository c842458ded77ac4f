/*
 * Asset giving the unit requirements per round. The index is clamped into range, so with 5
 * configurations index 7 reuses entry 4. An empty array yields an empty list.
 */
using System.Collections.Generic;
using Mivador;
using SeldaVan;
using UnityEngine;

namespace LordeTo
{
    public class RoundUnitSpawnConfig : ScriptableObject, IUnitSpawner
    {
        [SerializeField] protected UnitSpawnConfig[] configurations;

        public virtual List<UnitSpawnConfig.UnitReq> GetUnitRequirement(int index)
        {
            if(configurations.Length == 0)
            {
                return new List<UnitSpawnConfig.UnitReq>();
            }

            var idx = Mathf.Clamp(index, 0, configurations.Length - 1);
            return configurations[idx].Units;
        }
    }
}
