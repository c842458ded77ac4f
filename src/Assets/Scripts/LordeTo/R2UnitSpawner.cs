/*
 * Replaces R1UnitSpawner's index-to-config lookup with a per-room difficulty. Configurations are
 * grouped by name prefix once in Awake, and each call draws a random config from the group for
 * that room's difficulty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LordeTo
{
    public class R2UnitSpawner : R1UnitSpawner
    {
        enum Difficulty
        {
            Normal,
            Hard,
            Extreme
        }
        [SerializeField] Difficulty[] roomDifficulties;
        /// <summary>
        /// Null until Awake runs; until then GetUnitRequirement returns an empty list.
        /// </summary>
        Dictionary<Difficulty, IEnumerable<UnitSpawnConfig>> map;
        /// <summary>
        /// Same grouping as R2UnitSpawnConfig: "Extreme_1" and "extreme_2" both go under Extreme,
        /// and an unparsable prefix throws here.
        /// </summary>
        void Awake() => map = configurations.GroupBy(m => (Difficulty)System.Enum.Parse(typeof(Difficulty), m.name.Split('_')[0], true)).ToDictionary(m => m.Key, m => (IEnumerable<UnitSpawnConfig>)m);

        public override List<UnitSpawnConfig.UnitReq> GetUnitRequirement(int index)
        {
            if (map != null && roomDifficulties.Length > 0)
            {
                // With difficulties [Normal, Hard], index 4 clamps to 1, so a config from the Hard
                // group is used.
                var rounds = Mathf.Clamp(index, 0, roomDifficulties.Length - 1);
                if (map.TryGetValue(roomDifficulties[rounds], out var list) && list.Count() > 0)
                {
                    rounds = UnityEngine.Random.Range(0, list.Count());
                    return list.ElementAt<UnitSpawnConfig>(rounds).Units;
                }
            }

            return new List<UnitSpawnConfig.UnitReq>();
        }
    }
}
