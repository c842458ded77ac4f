/*
 * Picks room layouts for a procedurally built dungeon level and tracks which rooms and door plans
 * have already been used. Selections are staged in the "current" sets through the RecordCurrent
 * methods; CopyCurrent merges them into the committed sets, Clear discards them, and Reset wipes
 * the committed sets. SelectRooms reads all four sets to drop once-only rooms and reused big-room
 * plans, filters doors by level and room category, draws one unit category weighted by how many
 * doors carry it, then randomly takes big and small rooms whose doors match it. SelectAllRooms and
 * Combinations instead list every big room paired with each possible set of small rooms.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using MoonSharp.Interpreter;

namespace ProceduralDungeon
{
    public static class BlockRule
    {
        static BlockRule()
        {

        }

        /// <summary>
        /// Committed sets that persist across Clear calls; only Reset empties them.
        /// </summary>
        static HashSet<RoomConfiguration> onceOnlyRooms = new HashSet<RoomConfiguration>();
        /// <summary>
        /// Staged sets for the selection in progress; CopyCurrent moves their entries into the
        /// committed sets, and Clear drops them.
        /// </summary>
        static HashSet<RoomConfiguration> currentOnceRooms = new HashSet<RoomConfiguration>();
        static HashSet<DoorConfiguration> usedRoomPlans = new HashSet<DoorConfiguration>();
        static HashSet<DoorConfiguration> currentRoomPlans = new HashSet<DoorConfiguration>();

        /// <summary>
        /// The x value is the minimum big-room count and the y value the exclusive upper bound
        /// passed to Random.Next, after SelectRooms clamps both.
        /// </summary>
        public static Vector2Int BigCountRange { get; set; }

        public static void Reset()
        {
            onceOnlyRooms.Clear();
            usedRoomPlans.Clear();

        }

        public static void Clear()
        {
            currentRoomPlans.Clear();
            currentOnceRooms.Clear();
        }

        public static void CopyCurrent()
        {
            foreach (var item in currentRoomPlans)
            {
                usedRoomPlans.Add(item);
            }
            foreach (var item in currentOnceRooms)
            {
                onceOnlyRooms.Add(item);
            }
        }

        public static void RecordOnceOnlyRoom(RoomConfiguration config)
        {
            onceOnlyRooms.Add(config);
        }

        public static void RecordUsedPlan(DoorConfiguration doorConfig)
        {
            usedRoomPlans.Add(doorConfig);
        }

        public static void RecordCurrentRoom(RoomConfiguration roomConfig)
        {
            if (roomConfig.OnceOnly)
            {
                currentOnceRooms.Add(roomConfig);
            }
        }

        /// <summary>
        /// Only door plans of big rooms are staged, so the reuse check in SelectPlans only rejects
        /// plans of big rooms.
        /// </summary>
        public static void RecordCurrentPlan(DoorConfiguration doorConfig)
        {
            if (doorConfig.Room.Big)
            {
                currentRoomPlans.Add(doorConfig);
            }
            RecordCurrentRoom(doorConfig.Room);
        }

        public static void RecordCurrentPlans(IEnumerable<DoorConfiguration> doorConfig)
        {
            foreach (var item in doorConfig)
            {
                RecordCurrentPlan(item);
            }
        }

        public static bool PlanAlreadyUsed(DoorConfiguration doorConfig)
        {
            return usedRoomPlans.Contains(doorConfig) || currentRoomPlans.Contains(doorConfig);
        }

        public static List<IGrouping<RoomConfiguration, DoorConfiguration>> SelectRooms(IEnumerable<RoomConfiguration> rooms, System.Random random, int count, RoomCategory? desired)
        {
            // With count 3 and range (1, 5): minBig is 1 and maxBig is clamped to 4, so bigCount
            // falls in 1 to 3. If both clamp to the same value, Next returns that value.
            int minBig = Mathf.Clamp(BigCountRange.x, 0, count);
            int maxBig = Mathf.Clamp(BigCountRange.y, minBig, count + 1);
            // Except also removes duplicate rooms. The query is lazy and runs again on each
            // enumeration, so it reflects the sets at that moment.
            IEnumerable<RoomConfiguration> candidateRooms = rooms
                .Except(onceOnlyRooms)
                .Except(currentOnceRooms)
                .Where(HasRequiredLevel);

            foreach (var item in candidateRooms)
            {
                item.InitDoors();
            }

            // Only big rooms are filtered by the desired category argument; small rooms always
            // lose Relics, Chest and Event doors.
            var primaryPlans = SelectPlans(candidateRooms.Where(m => m.Big), desired);
            var backupPlans = SelectPlans(candidateRooms.Where(m => !m.Big));

            var allPlans = primaryPlans.Union(backupPlans);
            // Both pools are counted so the unit category reflects every door that could still be
            // chosen.
            var unitCategory = ChooseUnitCategory(allPlans.SelectMany(m => m), random);

            var bigCount = random.Next(minBig, maxBig);
            var primaryDoors = primaryPlans
                .Select(m => m.Where(n => n.MatchUnitCategory(unitCategory)))
                .TakeRandom(random, bigCount);
            var smallCount = count - bigCount;
            var backupDoors = backupPlans
                .Select(m => m.Where(n => n.MatchUnitCategory(unitCategory)))
                .TakeRandom(random, smallCount)
                .OrderByDescending(m => m.Count());

            // Grouping by Room turns each room's door sequence into one group. A room with no
            // matching doors yields no group, so the list can hold fewer than count entries.
            var plans = primaryDoors
                .Union(backupDoors)
                .SelectMany(m => m.GroupBy(d => d.Room));

            AssertUnitCategory(plans, unitCategory);
            return plans.ToList();
        }

        public static List<List<RoomConfiguration>> SelectAllRooms(IEnumerable<RoomConfiguration> rooms, int bigCount, int totalCount)
        {
            // With smallCount 2 and three small rooms, each big room yields three lists: itself
            // with small rooms 1 and 2, 1 and 3, or 2 and 3.
            int smallCount = totalCount - bigCount;
            RoomConfiguration[] bigRooms = rooms.Where(m => m.Big).ToArray();
            RoomConfiguration[] smallRooms = rooms.Except(bigRooms).ToArray();

            List<List<RoomConfiguration>> res = new List<List<RoomConfiguration>>();
            // Combinations needs m of at least 1, so a zero small count is handled here and each
            // big room stands alone.
            if (smallCount == 0 || smallRooms.Any() == false)
            {
                res.AddRange(bigRooms.Select(m => new List<RoomConfiguration> { m }));
                return res;
            }

            IEnumerable<int[]> comb = Combinations(smallCount, smallRooms.Count());
            foreach (RoomConfiguration bigRoom in bigRooms)
            {
                foreach (var item in comb)
                {
                    List<RoomConfiguration> sol = new List<RoomConfiguration>() { bigRoom };
                    // Combinations returns 1-based indices, hence the minus one. AddRange copies
                    // the values before the shared array is overwritten by the next combination.
                    sol.AddRange(item.Select(m => smallRooms.ElementAt(m - 1)));
                    res.Add(sol);
                }
            }

            return res;
        }

        /// <summary>
        /// 方法来自n个不同元素中选出m个元素的结果
        /// </summary>
        public static IEnumerable<int[]> Combinations(int m, int n)
        {
            // A single array is reused and yielded each time, so callers must copy it before
            // moving to the next combination. If m is larger than n, nothing is yielded.
            int[] result = new int[m];
            // The stack holds the values chosen so far; its depth gives the position being filled.
            // Popping a value resumes from it, so that position moves to the next larger value and
            // later positions fill in ascending order. For m 2 and n 3 this yields [1,2], [1,3],
            // [2,3].
            Stack<int> stack = new Stack<int>();
            stack.Push(0);

            while (stack.Count > 0)
            {
                int index = stack.Count - 1;
                int value = stack.Pop();
                while (value < n)
                {
                    result[index++] = ++value;
                    stack.Push(value);
                    if (index == m)
                    {
                        yield return result;
                        break;
                    }
                }
            }
        }

        static IEnumerable<IEnumerable<DoorConfiguration>> SelectPlans(IEnumerable<RoomConfiguration> rooms, RoomCategory? desired = null)
        {
            return rooms.Select(m => m.Doors
                .Where(d =>
                {
                    if (HasRequiredLevel(d) == false) return false;
                    // Small-room plans are never staged, so only big rooms are checked for reuse.
                    if (PlanAlreadyUsed(d) && m.Big) return false;
                    return MatchRoomCategory(d, desired);
                }));
        }

        static bool MatchRoomCategory(DoorConfiguration door, RoomCategory? desired)
        {
            // With desired null, all three categories are rejected. With desired Chest, only
            // Relics and Event doors are rejected.
            var except = new[] { RoomCategory.Relics, RoomCategory.Chest, RoomCategory.Event }
                .Where(m => m != desired);

            return except.Contains(door.RoomCategory) == false;
        }

        static SeldaVan.UnitCategory ChooseUnitCategory(IEnumerable<DoorConfiguration> plans, System.Random random)
        {
            // get distribution
            var distribution = plans
                .Select(n => n.UnitCategory)
                .Where(n => n != SeldaVan.UnitCategory.None)
                .GroupBy(m => m)
                .ToDictionary(m => m.Key, m => m.Count());

            // Counts of 3 and 1 give shares of 0.75 and 0.25. A draw of 0.8 passes the first
            // cumulative total and picks the second category.
            float totalCount = distribution.Sum(m => m.Value);
            var probability = distribution.ToDictionary(m => m.Key, m => m.Value / totalCount);

            var randomSeed = random.NextDouble();
            float chosenRatio = 0;
            foreach (var i in probability)
            {
                chosenRatio += i.Value;
                if (randomSeed <= chosenRatio)
                    return i.Key;
            }

            // include all units
            return SeldaVan.UnitCategory.None;
        }

        public static void AssertUnitCategory(IEnumerable<IGrouping<RoomConfiguration, DoorConfiguration>> plans, SeldaVan.UnitCategory? unit = null)
        {
            foreach (var item in plans)
            {
                foreach (var p in item)
                {
                    if (unit == null)
                        unit = p.UnitCategory;
                }
            }
        }

        public static bool SameUnitCategory(IEnumerable<DoorConfiguration> primaryDoors)
        {
            var categories = primaryDoors
                .Select(m => m.UnitCategory)
                .Where(m => m != SeldaVan.UnitCategory.None)
                .Distinct();

            // An empty input, or one holding only None, also counts as the same category.
            return categories.Count() <= 1;
        }

        static bool HasRequiredLevel(RoomConfiguration cfg)
        {
            // A room qualifies when at least one of its doors fits the current level.
            return cfg.Doors.Any(HasRequiredLevel);
        }

        public static bool HasRequiredLevel(DoorConfiguration cfg)
        {
            // Without a layout configuration, no door is filtered by level.
            if (LayoutMgr.Config == null)
                return true;

            return LayoutMgr.Config.MatchLevel(cfg.acceptableLevels);
        }

        public static bool HasEnoughRoomCategories(IEnumerable<Room> rooms)
        {
            var roomCategories = rooms.SelectMany(m => m.DynamicCategories).ToArray();
            var relicsCount = roomCategories.Count(m => m == RoomCategory.Relics);
            var chestCount = roomCategories.Count(m => m == RoomCategory.Chest);
            var eventCount = roomCategories.Count(m => m == RoomCategory.Event);

            // Each of the three categories must appear at least once across all the rooms
            // together; the rooms do not each need one.
            return relicsCount > 0 && chestCount > 0 && eventCount > 0;
        }
    }
}
