/*
 * Builds a Block room out of several sub-room configurations. When no database is active it tries
 * random room counts until a block fills up; otherwise it picks a stored plan from a database
 * table. Database plans are loaded once per table into a static cache and filtered against rooms
 * already used. They can be narrowed by a reserved entrance direction and by category, and the
 * chosen plan's rooms are recorded so later calls avoid them. The static lists persist across
 * instances until Reset or ResetAll clears them.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MoonSharp.Interpreter;

namespace ProceduralDungeon
{
    public class HybridConfiguration : RoomConfiguration
    {
        public override string Name { get; set; }
        public RoomConfiguration[] Rooms;
        public override IEnumerable<DoorConfiguration> AvailableDoors { get; protected set; }
        public Vector2Int RoomCountRange = new Vector2Int(3, 3);
        public Vector2Int BigCountRange = new Vector2Int(1, 1);
        public override void InitDoors()
        {
            foreach (var room in Rooms)
            {
                room.InitDoors();
            }
        }
        /// <summary>
        /// Retries with a fresh Block until it holds at least the requested number of scenes; more
        /// than 1000 attempts throws.
        /// </summary>
        private Room FindRoomGreedy(int id, System.Random random, RoomCategory? desired = null)
        {
            Block block = null;
            int count = maxCount;
            int min = 1;
            // Random.Next excludes its upper bound, so with RoomCountRange.y = 3 the count is 1 or
            // 2; the clamp keeps the bound between 1 and maxCount + 1.
            int th = Mathf.Clamp(RoomCountRange.y, min, maxCount + 1);
            // Static setting read by the block rules, assigned before any block is built.
            BlockRule.BigCountRange = BigCountRange;
            int tries = 0;
            do
            {
                count = random.Next(min, th);
                block = new Block(id, this);
                block.FindRoomsByPlan(random, count, desired);
                if (++tries > 1000)
                {
                    throw new Exception("failed to create block!");
                }
            } while (block.SceneNames.Count() < count);
            BlockRule.RecordCurrentPlans(block.GetPlans());
            return block;
        }
        private const int maxCount = 3;
        /// <summary>
        /// Forgets only the rooms chosen from database plans; cached plans and rooms recorded
        /// through RecordPlan stay.
        /// </summary>
        public static void Reset()
        {
            preChoices.Clear();
        }
        public static void ResetAll()
        {
            planCache.Clear();
            preChoices.Clear();
            totalChoices.Clear();
        }

        [SerializeField]
        bool ignoreRoomCategory;
        /// <summary>
        /// Rooms picked by FindRoomFromDB; they exclude plans in memory only, never in the query.
        /// </summary>
        static List<string> preChoices = new List<string>();
        /// <summary>
        /// Rooms passed to RecordPlan; they are excluded both in the database query and in memory.
        /// </summary>
        static List<string> totalChoices = new List<string>();
        class BlockPlan
        {
            public RoomCategory Category;
            public BlockRoomList RoomList;
            public Graph<RoomConfiguration, DoorConfiguration> Graph;
        }
        /// <summary>
        /// Parsed plans per table name, so each table is queried once until ResetAll.
        /// </summary>
        static Dictionary<string, List<BlockPlan>> planCache = new Dictionary<string, List<BlockPlan>>();

        public static void RecordPlan(IEnumerable<string> usedRooms)
        {
            totalChoices.AddRange(usedRooms.Distinct());
        }

        void LoadAllPlansFromDB()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine("select * from " + dbTable);
            // Builds one condition per room column, e.g. with totalChoices = [A] the first is
            // where (room1 IS NULL OR room1 NOT IN ('A', '')). Quotes inside names are doubled.
            // The trailing '' closes the list after the last comma and keeps it valid when no
            // choices are recorded.
            for (int i = 1; i <= maxCount; i++)
            {
                sb.Append(i == 1 ? "where" : "and");
                sb.Append($" (room{i} IS NULL OR room{i} NOT IN (");
                foreach (var choice in totalChoices)
                {
                    sb.Append("'" + (choice ?? string.Empty).Replace("'", "''") + "', ");
                }
                sb.Append("'')) ");
            }
            List<BlockPlan> matchedPlans = new List<BlockPlan>();
            DbUtil.active.Read(sb.ToString(), (DbDataReader reader) =>
            {
                BlockRoomList rooms = new BlockRoomList(maxCount);
                // Columns from 0 up to the list's capacity hold room names, null when the plan
                // uses fewer rooms; column 3 is the category name and column 4 the plan text.
                for (int i = 0; i < rooms.Capacity; i++)
                {
                    if (!reader.IsDBNull(i))
                    {
                        rooms.Add(reader.GetString(i));
                    }
                }
                var category = (RoomCategory)Enum.Parse(typeof(RoomCategory), reader.GetString(3));
                var plan = reader.GetString(4);
                var parser = new BlockPlanParser(Rooms);
                var newgraph = parser.Parse(rooms, plan);
                var checker = new BlockDoorCollector();
                newgraph.Traverse(checker, false, true);
                // A plan is kept only if every primary door found by the collector passes
                // BlockRule.HasRequiredLevel.
                if (checker.PrimaryDoors.All(BlockRule.HasRequiredLevel))
                {
                    matchedPlans.Add(new BlockPlan() { Graph = newgraph, RoomList = rooms, Category = category });
                }
            });
            // Throwing before the cache is written leaves the table uncached, so the next call
            // queries it again.
            if (matchedPlans.Count == 0)
            {
                throw new Exception("db table " + dbTable + " is empty!");
            }
            planCache[dbTable] = matchedPlans;
        }

        /// <summary>
        /// e.g. Name "Cave" at level index 2 reads table Cave_2.
        /// </summary>
        string dbTable { get { return string.Format("{0}_{1}", Name, LayoutMgr.Config.LevelIndex); } }        
        private Room FindRoomFromDB(int id, System.Random random, RoomCategory? desired = null)
        {
            Block block = new Block(id, this);
            if (!planCache.ContainsKey(dbTable))
            {
                LoadAllPlansFromDB();                
            }

            // Rooms added to totalChoices after the cache was loaded are caught by this filter
            // rather than by the query.
            IEnumerable<string> usedRooms = preChoices.Union(totalChoices);

            IEnumerable<BlockPlan> candidatePlans = planCache[dbTable].Where(m => !m.RoomList.Intersect(usedRooms).Any());
            
            if (LayoutMgr.Config.ReservedDoorDirection != null)
            {
                Door.Dir dir = LayoutMgr.Config.ReservedDoorDirection.Value;
                // Prefers plans with an outside edge whose door faces the reserved direction; if
                // none exists, the unfiltered list is kept. The category filter below falls back
                // the same way.
                var newList = candidatePlans.Where(m => HasEntrance(m.Graph, dir));
                if (newList.Any())
                {
                    candidatePlans = newList.ToList();
                }
            }

            if (desired != null)
            {
                var newList = candidatePlans.Where(m => m.Category == desired.Value);
                if (newList.Any())
                {
                    candidatePlans = newList.ToList();
                }
            }

            // Plans are grouped by room list, so one list with several graphs counts as a single
            // group; the first group of TakeRandom's result is taken, then a graph within it.
            IEnumerable<IGrouping<BlockRoomList, Graph<RoomConfiguration, DoorConfiguration>>> plans = candidatePlans.GroupBy(m=>m.RoomList, m=>m.Graph).TakeRandom(random);
            if (plans.Any())
            {
                var grouping = plans.First();
                var graphs = grouping.TakeRandom(random);
                if (graphs.Any())
                {
                    var first = graphs.First();
                    block.SetGraph(first);
                    // The plan's first room name and each once-only room's scene are remembered so
                    // later blocks avoid them until Reset.
                    preChoices.Add(plans.First().Key[0]);
                    foreach (var item in first.Vertices)
                    {
                        if (item.OnceOnly)
                        {
                            preChoices.Add(item.SceneName);
                        }
                    }
                }
            }
            else
            {
                // If no plan is left after filtering, null is returned rather than an empty block.
                block = null;
            }
            return block;
        }

        private bool HasEntrance(Graph<RoomConfiguration, DoorConfiguration> graph, Door.Dir dir)
        {
            foreach (var item in graph.Vertices)
            {
                IList<Tuple<DoorConfiguration, DoorConfiguration>> list;
                if (graph.GetEdgesOfVertex(item, out list))
                {
                    // An entrance is an edge with no second door, the form GraphBuilder uses for
                    // outside edges.
                    if (list.Any(m => m.Item1.Dir == dir && m.Item2 == null))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override Room CreateRoom(int id, System.Random random, RoomCategory? desired = null)
        {
            if (DbUtil.active == null)
            {
                return FindRoomGreedy(id, random, desired);
            }
            else
            {
                return FindRoomFromDB(id, random, desired);
            }
        }

        /// <summary>
        /// Returns null when categories are ignored or the list is empty; otherwise one entry of
        /// the list at random.
        /// </summary>
        public override RoomCategory? ChooseRoomCategory(List<RoomCategory> list, System.Random random)
        {
            RoomCategory? ret = null;
            if (ignoreRoomCategory)
            {
                return ret;
            }
            if (list.Count > 0)
            {
                int nextIdx = random.Next(0, list.Count);
                ret = list[nextIdx];
            }
            return ret;
        }
    }
}
