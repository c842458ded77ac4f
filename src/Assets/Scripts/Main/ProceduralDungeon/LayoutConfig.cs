/*
 * Holds one level's dungeon settings as a Unity asset and turns them into a list of Room objects.
 * Reset clears the static id counter and the record of generated scenes. Initialize seeds both
 * random generators. GenerateRooms then builds rooms from either a fixed category sequence or the
 * configuration pool, and records each exclusive room's scene so later filtering skips
 * configurations tied to it. The same asset picks weighted random weapon grades and checks a built
 * room graph against preferred door pairings. LayoutLogger walks a graph and writes a text dump of
 * its rooms and edges.
 */
using MoonSharp.Interpreter;
using LordeTo;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProceduralDungeon
{
    public class LayoutConfig : ScriptableObject
    {
        /// <summary>
        /// Cell size passed to AddCustomDoors when a room's custom doors are placed.
        /// </summary>
        public const float GridSize = 1.28f;

        public string ChapterTitle;
        /// <summary>
        /// Target room total for random generation; GenerateRandom lowers it by one for each
        /// configuration filtered out of the pool.
        /// </summary>
        public int RoomCount;
        public int EventRoomCount;
        public int ChestIndex = 1;
        public float PriceMultiplier = 1;
        public float WeaponPriceMultiplier = 1;
        public CustomLayout CustomLayout;

        [SerializeField]
        private RoomConfiguration[] Configurations;
        [SerializeField]
        private RoomConfiguration[] IsolatedConfigs;

        public Level LevelIndex;
        /// <summary>
        /// Zero means the seed comes from the current clock, so each run differs.
        /// </summary>
        public long SEED;
        public string NextLevel;
        public bool IncreateRoundOnFinish;
        [Obsolete("Camp is a part of normal level now")]
        public bool EnterCampOnFinish;
        public bool IsCamp;
        public bool CheckRoomRequirement;
        /// <summary>
        /// When set, teleport rooms are placed right after the first safe room instead of at the
        /// end.
        /// </summary>
        public bool LinearGraph;
        [Header("武器配置 2021/1/4")]
        public int MinWeaponLevel = 1;
        [Header("武器配置 2021/1/4")]
        public int MaxWeaponLevel = 10;

        public SeldaVan.WeaponGradeLevel[] WeaponConfigs;
        public SeldaVan.WeaponGradeProbability[] WeaponGradeConfigs;

        public Daytime Weather = Daytime.random;
        public DaytimeColorConfig[] WeathrColors = new DaytimeColorConfig[]
        {
            new DaytimeColorConfig
            {
                Daytime = Daytime.daylight,
                Color = new Color32(83, 97, 103, 255)
            },
            new DaytimeColorConfig
            {
                Daytime = Daytime.night,
                Color = new Color32(0, 73, 156, 255)
            },
            new DaytimeColorConfig
            {
                Daytime = Daytime.rainy,
                Color = new Color32(108, 164, 255, 255)
            },
            new DaytimeColorConfig
            {
                Daytime = Daytime.specific,
                Color = new Color32(83, 97, 103, 255)
            }
        };

        [Header("房间传送点")]
        public NextRoomTrigger Exit;
        public NextRoomTrigger ExitLeft;
        public NextRoomTrigger ExitUp;
        public NextRoomTrigger ExitDown;
        [Header("石门")]
        public TunnelDoor DoorH;
        [Header("石门")]
        public TunnelDoor DoorV;
        public DoorSwitch FloorSwitch;
        [Header("前景")]
        public GameObject[] FacadeLeaves;
        public RoundUnitSpawnConfig UnitSpawnConfig;

        /// <summary>
        /// Expands hybrid configurations into their member rooms and also keeps the hybrid entry
        /// itself; Union drops configurations present in both arrays.
        /// </summary>
        public IEnumerable<RoomConfiguration> AllConfigs
        {
            get
            {
                var list = new List<RoomConfiguration>();
                foreach (var item in IsolatedConfigs == null ? Configurations : Configurations.Union(IsolatedConfigs))
                {
                    if(item is HybridConfiguration hyb)
                    {
                        list.AddRange(hyb.Rooms);
                    }
                    list.Add(item);
                }
                return list;
            }
        }
        public PassiveSkill_ItemPickUp[] InitialSkills;
        /// <summary>
        /// Static, so the list is shared by every layout asset and survives between levels.
        /// </summary>
        public static List<NorviLor.ItemBase> InitialItems = new List<NorviLor.ItemBase>();
        public PreferedRoomPair[] PreferedRoomLinks;
        public AudioClip BackgroundMusic;

        public long Seed
        {
            get; private set;
        }

        /// <summary>
        /// One generator serves room creation, placement and weapon rolls, so the order of these
        /// calls changes every later result for the same seed.
        /// </summary>
        public System.Random random
        {
            get; private set;
        }

        /// <summary>
        /// When set, GenerateRandom requires a pooled room whose entrance faces this way and sorts
        /// such rooms toward the front of the layout.
        /// </summary>
        public Door.Dir? ReservedDoorDirection { get; set; }

        /// <summary>
        /// Vertical spacing between consecutive rooms in a fixed layout.
        /// </summary>
        public const float Radius = 15f;

        /// <summary>
        /// Static counter for room ids; each created room takes ++id.
        /// </summary>
        private static int id;
        /// <summary>
        /// Scene names of rooms already created, kept across layouts until Reset and read by
        /// FilterExclusive.
        /// </summary>
        private static List<string> exclusiveRooms = new List<string>();

        /// <summary>
        /// When set, the "mini" unique group always resolves to a configuration whose asset name
        /// ends in "food".
        /// </summary>
        public static bool FoodShopOnly
        {
            get;
            set;
        }

        /// <summary>
        /// After this, the first room id handed out is 1001, and no scene counts as generated yet.
        /// </summary>
        public static void Reset()
        {
            id = 1000;
            exclusiveRooms.Clear();
        }

        /// <summary>
        /// Must run before GenerateRooms or the weapon pickers, since they all draw from random.
        /// </summary>
        public void Initialize()
        {
            ReservedDoorDirection = null;
            Seed = SEED == 0 ? DateTime.Now.Ticks : SEED;
            // The cast keeps only the low 32 bits of the tick count, so distinct tick seeds can
            // map to the same generator state.
            UnityEngine.Random.InitState((int)Seed);
            random = new System.Random((int)Seed);
            foreach (var item in Configurations)
            {
                item.Name = item.name;
            }

            // Logs only the first configuration with zero grids; generation still continues.
            if (Configurations.Any(m => m.Grids == Vector2Int.zero))
            {
                Debug.LogError(Configurations.First(m => m.Grids == Vector2Int.zero).name + " grids is zero");
            }
        }

        /// <summary>
        /// Isolated rooms are added only on the random path; a custom layout produces exactly its
        /// listed sequence.
        /// </summary>
        public List<Room> GenerateRooms()
        {
            var result = new List<Room>(RoomCount);
            if (CustomLayout != null)
            {
                GenerateFixed(result);
            }
            else
            {
                GenerateRandom(result);
                GenerateIsolated(result);
            }

            return result;
        }

        /// <summary>
        /// Returns null when the configuration declines to create a room, but it still records the
        /// scene as exclusive in that case.
        /// </summary>
        private Room CreateRoom(int id, RoomConfiguration cfg, Bounds? bounds = null, RoomCategory? category = null)
        {
            cfg.InitDoors();
            var room = cfg.CreateRoom(id, random, category);
            if (room != null)
            {
                room.AddCustomDoors(room.AvailableDoors, GridSize);
                if (!bounds.HasValue)
                {
                    bounds = GetRoomArea(room);
                }

                // The position is the area centre plus a random offset scaled by the area's size.
                room.Position = bounds.Value.center + Vector3.Scale(bounds.Value.size, random.InUnitCircle());
            }

            // Only counted or once-only configurations register their scene, which hides any
            // configuration whose ExclusiveScene matches it.
            if (cfg.Count > 0 || cfg.OnceOnly)
            {
                exclusiveRooms.Add(cfg.SceneName);
            }
            return room;
        }

        /// <summary>
        /// Moves the centre away from each door's direction by twice the 12x8 extent. For example,
        /// one door whose vector is (1,0) gives a centre of (-24,0).
        /// </summary>
        private Bounds GetRoomArea(Room room)
        {
            var center = Vector2.zero;
            var lenth = new Vector2(12, 8);
            foreach (var item in room.AvailableDoors.Select(m => Door.ToVector(m.Dir)))
            {
                center -= Vector2.Scale(item, lenth * 2);
            }

            return new Bounds(center, lenth);
        }

        /// <summary>
        /// Groups configurations by each category used in the custom sequence, then fills every
        /// slot in order with a random member of that slot's category.
        /// </summary>
        private void GenerateFixed(List<Room> result)
        {
            var map = CustomLayout.Rooms.Distinct().ToDictionary(m => m, m => new List<RoomConfiguration>());
            foreach (var item in Configurations)
            {
                if (map.TryGetValue(item.Category, out var categoryList))
                {
                    categoryList.Add(item);
                }
            }

            if (map.ContainsKey(RoomCategory.Battle))
            {
                // The comparer puts larger grid areas first.
                map[RoomCategory.Battle].Sort((r0, r1) =>
                {
                    var s0 = r0.Grids.sqrMagnitude;
                    return r1.Grids.sqrMagnitude.CompareTo(s0);
                });
            }
            List<RoomConfiguration> configurations;

            var bounds = new Bounds(Vector3.zero, new Vector3(60, 1));

            foreach (var item in CustomLayout.Rooms)
            {
                configurations = map[item];
                // Both branches pick a uniform index; an empty category list makes ElementAt
                // throw.
                var index = item == RoomCategory.Battle ? Mathf.FloorToInt((float)random.NextDouble() * configurations.Count()) : random.Next(configurations.Count());
                var cfg = configurations.ElementAt(index);
                if (!string.IsNullOrEmpty(cfg.Unique))
                {
                    // Removing every configuration that shares the unique key means later slots of
                    // this category cannot repeat that group.
                    configurations.RemoveAll(m => m.Unique.Equals(cfg.Unique));
                }
                var room = CreateRoom(++id, cfg, bounds);
                result.Add(room);
                // Rooms stack upward by Radius, so the third room is centred at (0,30).
                bounds.center += Vector3.up * Radius;
            }
        }

        /// <summary>
        /// Builds the random layout in stages: one room per unique group, one per single-count
        /// configuration, then a shuffled pick list of multi-count and filler configurations. Safe
        /// rooms lead the result and the pooled rooms follow them.
        /// </summary>
        private void GenerateRandom(List<Room> result)
        {
            // The query is deferred, so each later enumeration re-runs FilterExclusive against the
            // scenes that CreateRoom has added since.
            var valids = Configurations.Where(FilterExclusive).Where(m => !m.IsAccomplished());
            // For example, RoomCount 12 with 10 configurations of which 2 are filtered out gives
            // count 10.
            var count = RoomCount - (Configurations.Length - valids.Count());
            var safeRoomIndex = -1;
            // Places a room in result; safeRoomIndex ends as the index of the last leading safe
            // room, or stays -1 if there is none.
            Action<Room> action = room =>
            {
                if (room.Category == RoomCategory.Safe)
                {
                    result.Insert(0, room);
                    safeRoomIndex++;
                }
                else if (LinearGraph)
                {
                    if (room.Category == RoomCategory.Teleport)
                    {
                        // Safe rooms are inserted at the front, so this finds the most recently
                        // added one.
                        var index = result.FindIndex(m => m.Category == RoomCategory.Safe);
                        if (index >= 0)
                        {
                            result.Insert(index + 1, room);
                        }
                        else
                        {
                            result.Insert(0, room);
                        }
                    }
                    else
                    {
                        result.Add(room);
                    }
                }
                else
                {
                    result.Add(room);
                }
            };
            // Exactly one configuration is chosen per distinct Unique key.
            foreach (var item in valids.Where(m => !string.IsNullOrEmpty(m.Unique)).Select(m => m.Unique).Distinct())
            {

                var rooms = valids.Where(m => m.Unique.Equals(item));
                RoomConfiguration cfg;
                if (FoodShopOnly && item.Equals("mini"))
                {
                    cfg = rooms.Where(m => m.name.EndsWith("food")).First();
                }
                else if (item.Equals("unlock"))
                {
                    cfg = rooms.First();
                }
                else
                {
                    var index = random.Next(rooms.Count());
                    cfg = rooms.ElementAt(index);
                }
                
                var room = CreateRoom(++id, cfg);
                room.Category = cfg.Category;
                action(room);
            }
            // Configurations with Count 1 and no unique key each yield one room.
            foreach (var item in valids.Where(m => m.Count == 1 && string.IsNullOrEmpty(m.Unique)))
            {
                var room = CreateRoom(++id, item);
                room.Category = item.Category;
                action(room);
            }

            HybridConfiguration.Reset();

            var pickList = new List<RoomConfiguration>(count - result.Count);
            var multiValids = valids.Where(m => m.Count > 1 && string.IsNullOrEmpty(m.Unique));
            // Multi-count configurations appear Count times in the pick list.
            foreach (var item in multiValids)
            {
                for (int i = 0; i < item.Count; i++)
                {
                    pickList.Insert(0, item);
                }
            }
            // True when no multi-count configuration exists, which means the list can only hold
            // Count-0 filler entries.
            var autoInsert = pickList.Count == 0;

            multiValids = valids.Where(m => m.Count == 0 && string.IsNullOrEmpty(m.Unique));
            // Fills the remaining room slots with random Count-0 configurations; this is skipped
            // when the earlier stages already reach count.
            for (int i = 0, n = count - result.Count - pickList.Count; i < n; i++)
            {
                var index = Mathf.FloorToInt((float)random.NextDouble() * multiValids.Count());
                var item = multiValids.ElementAt(index);
                // Inserts at a random index so filler entries mix with the multi-count entries;
                // Next(0) returns 0 for an empty list.
                pickList.Insert(random.Next(pickList.Count), item);
            }

            if (pickList.Count == 0)
            {
                return;
            }

            if (autoInsert)
            {
                pickList.Sort((c0, c1) =>
                {
                    return c0.Count.CompareTo(c1.Count);
                });
            }

            List<Room> rs = new List<Room>(pickList.Count);
            // Relics and Chest can each be assigned once; Event is offered too when more than two
            // rooms are picked.
            var catergories = new List<RoomCategory> { RoomCategory.Relics, RoomCategory.Chest };
            if (pickList.Count > catergories.Count)
            {
                catergories.Add(RoomCategory.Event);
            }
            for (int i = 0; i < pickList.Count; i++)
            {
                var c = pickList[i];
                int b = 0;
                bool created = false;
                do
                {
                    RoomCategory? cate = c.ChooseRoomCategory(catergories, random);
                    // After ten failed attempts the room is created without a forced category.
                    if (b > 9)
                    {
                        cate = null;
                    }
                    var r = CreateRoom(++id, c, category: cate);
                    if (r != null)
                    {
                        created = true;
                        if (cate != null)
                        {
                            // The category is removed only after a room is actually created with
                            // it.
                            catergories.Remove(cate.Value);
                        }
                    }
                    else
                    {
                        b++;
                        continue;
                    }
                    rs.Add(r);
                }
                while (created == false);
            }

            // Throws when no pooled room has an entrance facing the reserved direction.
            if (ReservedDoorDirection != null)
            {
                if (!rs.Any(m => m.TryGetEntrance(out Door.Dir? dirOut) && dirOut.Value == ReservedDoorDirection.Value))
                    throw new Exception("No out door matches reserved!");
            }
            // After sorting, the last room is the one with the most doors, favouring a match with
            // the reserved direction.
            rs.Sort(CompareGeneralRooms);
            if (safeRoomIndex < 0)
            {
                // With no safe room, the last pooled room becomes the start room, and its category
                // is reset to its configuration's category.
                var last = rs.Last();
                last.Category = last.Config.Category;
                result.Insert(0, last);
                rs.RemoveAt(rs.Count - 1);
                safeRoomIndex = 0;
            }
            // Each insert goes right after the safe rooms, which reverses the list: [A,B,C] ends
            // as safe, C, B, A.
            foreach (var item in rs)
            {
                result.Insert(safeRoomIndex + 1, item);
            }
        }

        /// <summary>
        /// A room whose entrance faces the reserved direction sorts after one that does not;
        /// otherwise rooms order by ascending door count.
        /// </summary>
        private int CompareGeneralRooms(Room r0, Room r1)
        {
            var count0 = r0.AvailableDoors;
            var count1 = r1.AvailableDoors;
            if (ReservedDoorDirection != null)
            {
                var f0 = r0.TryGetEntrance(out Door.Dir? dirOut0) && dirOut0 == ReservedDoorDirection.Value;
                var f1 = r1.TryGetEntrance(out Door.Dir? dirOut1) && dirOut1 == ReservedDoorDirection.Value;
                if (f0 && !f1) return 1;
                if (!f0 && f1) return -1;
            }
            return count0.Count().CompareTo(count1.Count());
        }

        /// <summary>
        /// Isolated rooms take ids from 9001 and do not advance the shared counter.
        /// </summary>
        private void GenerateIsolated(List<Room> result)
        {
            var isolatedId = 9000;
            if (IsolatedConfigs == null || IsolatedConfigs.Length == 0)
            {
                return;
            }
            var list = new List<RoomConfiguration>(IsolatedConfigs);
            var max = Mathf.Min(IsolatedConfigs.Length, 2);
            // The upper bound is exclusive and max is at most 2, so count is 1.
            var count = this.random.Next(1, max);
            foreach (var item in list.TakeRandom(random, count))
            {
                var room = CreateRoom(++isolatedId, item);
                room.Isolated = true;
                result.Add(room);
            }
        }

        /// <summary>
        /// Keeps a configuration with no exclusive scene, or one whose scene has not been generated
        /// yet.
        /// </summary>
        private static bool FilterExclusive(RoomConfiguration cfg)
        {
            return string.IsNullOrWhiteSpace(cfg.ExclusiveScene) || !exclusiveRooms.Contains(cfg.ExclusiveScene);
        }

        public static bool GeneratedRoom(string sceneName)
        {
            return exclusiveRooms.Contains(sceneName);
        }

        /// <summary>
        /// LevelIndex of zero or below matches every level; otherwise the flags must overlap, so
        /// 0b0110 matches 0b0010.
        /// </summary>
        public bool MatchLevel(Level lv)
        {
            if (LevelIndex <= 0) return true;
            return (LevelIndex & lv) != 0;
        }

        /// <summary>
        /// Unlike AllConfigs, a hybrid entry is replaced by its member rooms rather than kept
        /// alongside them.
        /// </summary>
        public IEnumerable<RoomConfiguration> GetRoomConfigurations()
        {
            var list = new List<RoomConfiguration>();
            foreach (var item in Configurations.Union(IsolatedConfigs))
            {
                if (item is HybridConfiguration)
                {
                    list.AddRange((item as HybridConfiguration).Rooms);
                }
                else
                {
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Uniform pick from WeaponConfigs; returns null when none are set.
        /// </summary>
        public SeldaVan.WeaponGradeLevel GetRandomWeaponConfigBackup()
        {
            if (WeaponConfigs == null || WeaponConfigs.Length == 0)
            {
                return null;
            }
            var index = random.Next(WeaponConfigs.Length);
            return WeaponConfigs[index];
        }

        public SeldaVan.WeaponGradeLevel GetRandomWeaponConfig()
        {
            NorviLor.WeaponGradeEnum grade = NorviLor.WeaponGradeEnum.GOLD;
            // Both bounds are inclusive; the level is rolled even when the fallback path is taken.
            int level = random.Next(MinWeaponLevel, MaxWeaponLevel + 1);

            if (WeaponGradeConfigs != null && WeaponGradeConfigs.Length != 0)
            {
                // Works on new instances holding normalised weights, so the asset's probabilities
                // stay unchanged.
                float factor = WeaponGradeConfigs.Sum(m => m.Probability);
                SeldaVan.WeaponGradeProbability[] ps = WeaponGradeConfigs.Select(m => new SeldaVan.WeaponGradeProbability { Grade = m.Grade, Probability = m.Probability / factor }).ToArray();

                float prev = 0;
                foreach (var item in ps)
                {
                    item.Probability += prev;
                    prev = item.Probability;
                }
                double rand = this.random.NextDouble();

                // Scans the cumulative values backward and keeps the lowest entry still at or
                // above rand. For example, weights 2,1,1 give 0.5,0.75,1.0, and a rand of 0.6
                // selects the second grade.
                for (int i = ps.Length - 1; i >= 0; i--)
                {
                    if (ps[i].Probability < rand)
                    {
                        break;
                    }
                    else
                    {
                        grade = ps[i].Grade;
                    }
                }
            }
            else
            {
                Debug.LogError("No weapon config for level: " + this.name);
                return GetRandomWeaponConfigBackup();
            }

            return new SeldaVan.WeaponGradeLevel
            {
                Grade = grade,
                Level = level
            };
        }

        /// <summary>
        /// Succeeds when there are no preferred links, or when each link whose two configurations
        /// appear in the graph is satisfied by some edge.
        /// </summary>
        public bool MatchRoomPairs(Graph<Room, Door> graph)
        {
            if (PreferedRoomLinks == null)
            {
                return true;
            }
            var rooms = graph.Vertices.Select(m => m.Config);

            var checker = new RoomPairChecker(PreferedRoomLinks.Where(m => rooms.Contains(m.R0) && rooms.Contains(m.R1)));
            graph.Traverse(checker, false, true);
            return checker.Passed;
        }

        [Serializable]
        public class PreferedRoomPair
        {
            public RoomConfiguration R0;
            public RoomConfiguration R1;
            public bool FixD0;
            public bool FixD1;
            public Door.Dir D0;
            public Door.Dir D1;

            /// <summary>
            /// Both configurations must match in the given order; a direction is checked only when
            /// its Fix flag is set.
            /// </summary>
            public bool Match(Door d0, Door d1)
            {
                if(R0 != d0.Room.Config || R1 != d1.Room.Config)
                {
                    return false;
                }
                var pred1 = !FixD0 || D0 == d0.Direction;
                var pred2 = !FixD1 || D1 == d1.Direction;
                return pred1 && pred2;
            }
        }

        private class RoomPairChecker : IVisitor<Room, Door>
        {
            private List<PreferedRoomPair> list;

            public bool Passed => list.Count == 0;

            public RoomPairChecker(IEnumerable<PreferedRoomPair> pairs)
            {
                list = new List<PreferedRoomPair>(pairs);
            }

            /// <summary>
            /// Tries both orientations of the edge and consumes at most one pair, so two identical
            /// pairs need two matching edges.
            /// </summary>
            public void VisitEdge(Door d0, Door d1)
            {
                if (d0 == null || d1 == null)
                {
                    return;
                }
                for (int i = 0; i < list.Count; i++)
                {
                    var item = list[i];
                    if (item.Match(d0, d1) || item.Match(d1, d0))
                    {
                        list.RemoveAt(i);
                        return;
                    }
                }
            }

            public void VisitVertex(Room vertex)
            {
            }
        }

        [Serializable]
        public class DaytimeColorConfig
        {
            public Daytime Daytime;
            public Color Color;
        }
    }

    /// <summary>
    /// Accumulates a text dump of visited rooms and edges; ToString returns the accumulated text.
    /// </summary>
    public class LayoutLogger : IVisitor<Room, Door>
    {
        List<DoorConfiguration> usedDoors;
        System.Text.StringBuilder builder;
        public string Prefix { get; set; } = "";

        public LayoutLogger(long? id = null)
        {
            this.builder = new System.Text.StringBuilder();
            this.usedDoors = new List<DoorConfiguration>();
            if (id.HasValue)
            {
                // Prefix is still empty here because it can only be set after construction.
                builder.AppendLine(string.Format("{0}Layout {1}:", Prefix, id.Value));
            }
        }

        public void Clear()
        {
            this.builder.Clear();
            this.usedDoors.Clear();
        }

        /// <summary>
        /// Writes each edge as room id and direction for both ends, marking entrances and writing
        /// "(Null)" for a missing door.
        /// </summary>
        public void VisitEdge(Door d0, Door d1)
        {
            builder.Append(Prefix + "\tE: ");
            builder.Append(d0 == null ? "(Null)" : string.Format("{0}.{1}", d0.Room.Id, d0.Direction));
            if (d0 != null && d0.IsEntrance)
            {
                builder.Append(" (Entrance)");
            }
            builder.Append(" - ");
            builder.Append(d1 == null ? "(Null)" : string.Format("{0}.{1}", d1.Room.Id, d1.Direction));
            if (d1 != null && d1.IsEntrance)
            {
                builder.Append(" (Entrance)");
            }
            builder.AppendLine();
        }

        public void VisitVertex(Room vertex)
        {
            vertex.Log(builder, Prefix);
            if (vertex.Graph != null)
            {
                var collector = new BlockDoorCollector();
                vertex.Graph.Traverse(collector, false, true);
                // Collects the primary doors of big rooms from the room's nested graph.
                usedDoors.AddRange(collector.PrimaryDoors.Where(m => m.Room.Big));
            }
        }

        public void CheckDuplicatePlans()
        {
            foreach (var item in usedDoors.GroupBy(m => m))
            {
                
            }
        }

        public override string ToString()
        {
            return builder.ToString();
        }
    }
}
