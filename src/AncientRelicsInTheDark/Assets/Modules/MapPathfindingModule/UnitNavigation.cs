/*
 * Finds a walking route between two world points on a tile grid and thins it into a short list of
 * waypoints. Navigate runs an A* search over eight-neighbour cells, keeping the open list sorted
 * through AddToList and scoring with ComputeHScore, then rebuilds the cell chain through Parent
 * links. It drops collinear waypoints, then hands the list to Optimization2, which removes more
 * waypoints wherever NavigateDirectly confirms a straight walkable line between the ones that
 * remain. All grid queries go through the TileMapRoomData passed in, and no state is kept between
 * calls.
 */
using System.Collections.Generic;
using UnityEngine;

public static class UnitNavigation
{
    /// <summary>
    /// Keeps openlist sorted by descending F, so the cheapest node sits at the end and can be
    /// popped directly. Scanning from the tail, the node goes just after the last entry whose F is
    /// not smaller. For F values [9,7,4], a node with F 7 lands at index 2, giving [9,7,7,4], so
    /// among equal F the newest is popped first. If every entry is smaller, the node goes to index
    /// 0.
    /// </summary>
    private static void AddToList(UnitNavigationNode node, UnitNavigationNodes openlist, HashSet<int> openHashSet, TileMapRoomData data)
    {
        //从堆尾向前扫描找到合适位置插入，保证List顺序
        int cnt = openlist.Count;
        int index = 0;
        for(int i = cnt - 1; i >= 0; i--)
        {

            if(openlist[i].F >= node.F)
            {
                index = i+1;
                break;
            }
        }
        openlist.Insert(index, node);
        // The cell key is recorded so that membership tests in Navigate don't have to scan the
        // list.
        openHashSet.Add(data.GetKeyFromWorldCell(node.Cell.x, node.Cell.y));
    }

    /// <summary>计算导航路径</summary>
    /// <param name="from">起点</param>
    /// <param name="to">目标点</param>
    /// <returns>路径</returns>
    public static UnitNavigationNodes Navigate(Vector3 from, Vector3 to, TileMapRoomData data)
    {
        // The result is an empty list when either endpoint is unwalkable or when the search runs
        // out of open nodes.
        UnitNavigationNodes ret = new UnitNavigationNodes();
        if(!data.IsWalkable(from) || !data.IsWalkable(to))
            return ret;

        Vector3Int cellFrom = data.WorldToCell(from);
        Vector3Int cellTo = data.WorldToCell(to);


        UnitNavigationNode node = null;
        UnitNavigationNode fromNode = new UnitNavigationNode() { Cell = cellFrom };
        UnitNavigationNode toNode = new UnitNavigationNode() { Cell = cellTo };
        // Cells are compared by key, so any world point inside the goal cell counts as reached.
        int destinationKey = data.GetKeyFromWorldCell(toNode.Cell.x, toNode.Cell.y);

        UnitNavigationNodes openList = new UnitNavigationNodes();
        HashSet<int> openHashSet = new HashSet<int>();
        HashSet<int> closedHashSet = new HashSet<int>();

        int newG = 0;

        AddToList(fromNode, openList, openHashSet, data);

        bool found = false;
        while (openList.Count > 0)
        {
            //取出F最小的节点
            node = openList[openList.Count - 1];
            // Removing the last entry pops the lowest F, given the order that AddToList keeps.
            openList.RemoveAt(openList.Count - 1);
            //加入关闭表
            int nodeWKey = data.GetKeyFromWorldCell(node.Cell.x, node.Cell.y);
            openHashSet.Remove(nodeWKey);
            // Once closed, a cell is skipped whenever it shows up again as a neighbour.
            closedHashSet.Add(nodeWKey);
            
            //搜索当前节点相邻节点
            List<UnitNavigationNode> adjacents = GetWalkableAdjacentSquares(node.Cell.x, node.Cell.y, data);
            // Every step costs 1, diagonal or straight, so G counts the cells moved.
            newG = node.G+1;
            foreach (var item in adjacents)
            {
                int itemKey = data.GetKeyFromWorldCell(item.Cell.x, item.Cell.y);

                //找到目标？
                if (itemKey == destinationKey)
                {
                    // The goal is accepted as soon as it appears as a neighbour, before the closed
                    // and open checks, and it becomes the head of the Parent chain.
                    item.Parent = node;
                    node = item;
                    found = true;
                    break;
                }

                //在关闭表中？
                if (closedHashSet.Contains(itemKey))
                    continue;

                //在开表中？
                if (openHashSet.Contains(itemKey))
                {
                    // The open list holds separate node objects, so the existing one is looked up
                    // by cell to compare and update its cost.
                    UnitNavigationNode open = openList.Find(n => n.Cell == item.Cell);
                    // A shorter route replaces G and Parent. Because F changes, the node is
                    // removed and reinserted to keep the list ordered.
                    if (open != null && newG + open.H < open.F)
                    {
                        open.G = newG;
                        open.F = open.G + open.H;
                        open.Parent = node;
                        openList.Remove(open);
                        AddToList(open, openList, openHashSet, data);
                    }
                }
                else
                {
                    //加入到开表
                    item.G = newG;
                    item.H = ComputeHScore(item.Cell.x, item.Cell.y, toNode.Cell.x, toNode.Cell.y);
                    item.F = item.G + item.H; // Compute the f value
                    item.Parent = node;
                    AddToList(item, openList, openHashSet, data);
                }
            }

            // Breaking out with node set to the goal lets the rebuild below walk its chain.
            // Otherwise node is cleared each round, so an exhausted open list leaves it null and
            // the path empty.
            if (found)
                break;

            //没找到目标？
            node = null;
        }

        // Waypoints in the middle use cell centres: CellToWorld gives the cell corner, and half
        // the cell size is added to it.
        Vector3 half = data.TM.cellSize / 2;
        // Walking Parent links from the goal and inserting each node at index 0 gives the path in
        // start-to-goal order.
        while (node != null)
        {
            // The first node reached is the goal cell, so it takes the exact destination point
            // instead of a cell centre.
            if (ret.Count == 0)
                node.Target = to;
            else
            {
                node.Target = data.CellToWorld(node.Cell) + half;
            }
            //add to ret path
            ret.Insert(0, node);
            node = node.Parent;
        }

        // The start cell's node takes the exact starting point.
        if(ret.Count > 0)
            ret[0].Target = from;
        //去除多余节点
        for (int i = ret.Count - 2; i >= 1; i--)
        {
            // Interior waypoints are scanned from the end backwards. A removal then only shifts
            // entries already visited, and the next check compares against the surviving
            // neighbour.
            UnitNavigationNode cur = ret[i];
            UnitNavigationNode prev = ret[i - 1];
            UnitNavigationNode next = ret[i + 1];

            bool isNextSameX = Mathf.Approximately(next.Target.x, cur.Target.x);
            bool isPrevSameX = Mathf.Approximately(cur.Target.x, prev.Target.x);
            // A waypoint is dropped when both neighbouring segments are vertical, or when neither
            // is and their slopes match. The slope division is reached only when neither segment
            // is vertical. For (0.5,0.5), (1.5,1.5), (2.5,2.5) both slopes are 1, so the middle
            // point goes. The first and last entries are never examined.
            if (isNextSameX && isPrevSameX ||
                (isNextSameX == isPrevSameX &&
                 Mathf.Approximately(((next.Target.y - cur.Target.y) / (next.Target.x - cur.Target.x)), (cur.Target.y - prev.Target.y) / (cur.Target.x - prev.Target.x))))
            {
                ret.RemoveAt(i);
            }
        }
        Optimization2(ret, data);

        return ret;
    }

    /// <summary>
    /// Works back from the last waypoint. For ret[i], it scans earlier waypoints from i-2 down to 0
    /// and records the lowest index j that NavigateDirectly can reach from ret[i].Target. It then
    /// deletes everything in between and continues from j. The scan tolerates iteration failed
    /// checks and stops at the next one, so with the default of 5 the sixth failure ends it. prev
    /// starts at i-1, so i drops by at least one on each pass.
    /// </summary>
    static void Optimization2(UnitNavigationNodes ret, TileMapRoomData data,int iteration = 5)
    {
        // Any exception ends the pruning early, leaving the list as pruned so far.
        try
        {
            for (int i = ret.Count - 1; i >= 1;)
            {
                int prev = i - 1;
                var to = ret[i].Target;
                int cnt = iteration;
                for (int j = i - 2; j >= 0; j--)
                {
                    if (NavigateDirectly(to, ret[j].Target, data))
                        prev = j;
                    else
                    {
                        if (cnt <= 0)
                            break;
                        cnt--;
                    }
                }
                // Removal runs from high to low index so the lower indices stay valid.
                for (int n = i - 1; n > prev; n--)
                {
                    ret.RemoveAt(n);
                }
                i = prev;
            }
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Tests whether a straight segment between two world points crosses only walkable cells,
    /// walking the grid cell by cell along the line. A null room or an unwalkable endpoint gives
    /// false. The endpoints may be swapped so the walk always runs upward or rightward.
    /// </summary>
    public static bool NavigateDirectly(Vector3 from, Vector3 to, TileMapRoomData data)
    {
        if (data == null)
        {
            return false;
        }
        if (!data.IsWalkable(from) || !data.IsWalkable(to))
            return false;

        bool isWalkable = true;
        Vector3 size = data.TM.cellSize;
        // When both points share a column, the walk checks that column from the lower row up to,
        // but not including, the upper row; the upper row's cell was covered by the endpoint
        // check.
        if (data.WorldToCell(from).x == data.WorldToCell(to).x)
        {
            if (to.y < from.y)
            {
                //exchange from、to
                var tmp = from;
                from = to;
                to = tmp;
            }

            Vector3Int cellFrom = data.WorldToCell(from);
            Vector3Int cellTo = data.WorldToCell(to);

            for (int i = cellFrom.y; i < cellTo.y; i++)
            {
                if (!data.IsWalkable(cellFrom.x, i))
                {
                    isWalkable = false;
                    break;
                }
            }
            return isWalkable;

        }
        // Slopes steeper than 1 are walked row by row and shallower ones column by column, so each
        // step moves the other coordinate by less than one step length.
        float k = (to.y - from.y) / (to.x - from.x);
        int curCount = 0;
        if (Mathf.Abs(k) > 1)
        {
            if (to.y < from.y)
            {
                var tmp = from;
                from = to;
                to = tmp;
            }
            k = (to.y - from.y) / (to.x - from.x);
            Vector3Int cell = data.WorldToCell(from);
            // diffWidth is the vertical distance from the start point to the top edge of its row.
            // curWidth is the x where the line crosses that edge, and remainWidth is the vertical
            // distance left beyond it.
            float diffWidth = (cell.y + 1) * size.y - from.y;
            float curWidth = diffWidth / k + from.x;
            float remainWidth = to.y - from.y - diffWidth;
            if (!data.IsWalkable(cell))
            {
                return false;
            }
            while (remainWidth > 0)
            {
                // After 101 steps the walk stops and reports the line as blocked.
                if (curCount++ > 100)
                {
                    isWalkable = false;
                    break;
                }
                int wIndex = Mathf.FloorToInt(curWidth / size.x);
                // If the crossing stays in the current column, the line just moves up a row.
                // Otherwise it passed through the neighbouring column in this row first, so that
                // cell and the one above it are both checked.
                if (cell.x == wIndex)
                {
                    cell.y++;
                    if (!data.IsWalkable(cell))
                    {
                        isWalkable = false;
                        break;
                    }
                }
                else
                {
                    cell.x = wIndex;
                    if (!data.IsWalkable(cell))
                    {
                        isWalkable = false;
                        break;
                    }
                    cell.y++;
                    if (!data.IsWalkable(cell))
                    {
                        isWalkable = false;
                        break;
                    }
                }
                // This moves on to the next row edge: one row less remains, and the crossing x
                // shifts by size.y/k.
                remainWidth -= size.y;
                curWidth += size.y / k;
            }

        }
        else
        {
            if (to.x < from.x)
            {
                var tmp = from;
                from = to;
                to = tmp;
            }
            k = (to.y - from.y) / (to.x - from.x);
            Vector3Int cell = data.WorldToCell(from);
            // This mirrors the steep case with the axes swapped. With 1x1 cells, from (0.5,0.5) to
            // (2.5,1.5): k is 0.5, diffWidth 0.5, curHeight 0.75 and remainHeight 1.5. Step one
            // stays in row 0 and checks (1,0). Step two finds row 1, checks (1,1) and then (2,1),
            // and remainHeight drops below zero.
            float diffWidth = (cell.x + 1) * size.x - from.x;
            float curHeight = diffWidth * k + from.y;
            float remainHeight = to.x - from.x - diffWidth;
            if (!data.IsWalkable(cell))
                return false;
            while (remainHeight > 0)
            {
                if (curCount++ > 100)
                {
                    isWalkable = false;
                    break;
                }

                int hIndex = Mathf.FloorToInt(curHeight / size.y);
                if (cell.y == hIndex)
                {
                    cell.x++;
                    if (!data.IsWalkable(cell))
                    {
                        isWalkable = false;
                        break;
                    }
                }
                else
                {
                    cell.y = hIndex;
                    if (!data.IsWalkable(cell))
                    {
                        isWalkable = false;
                        break;
                    }
                    cell.x++;
                    if (!data.IsWalkable(cell))
                    {
                        isWalkable = false;
                        break;
                    }
                }
                remainHeight -= size.x;
                curHeight += size.y * k;
            }
        }
        return isWalkable;
    }
    /// <summary>获取所有周边可行走节点</summary>
    private static List<UnitNavigationNode> GetWalkableAdjacentSquares(int x, int y, TileMapRoomData data)
    {
        // The eight neighbours are listed clockwise from the upper left, and only walkable cells
        // are kept. Each becomes a fresh node with no scores, so Navigate fills G, H and F.
        var proposedLocations = new List<UnitNavigationNode>();
        Vector3Int[] arr = new Vector3Int[] { new Vector3Int(x - 1, y + 1, 0), new Vector3Int(x, y + 1, 0), new Vector3Int(x + 1, y + 1, 0), new Vector3Int(x + 1, y, 0), new Vector3Int(x + 1, y - 1, 0), new Vector3Int(x, y - 1, 0), new Vector3Int(x - 1, y - 1, 0), new Vector3Int(x - 1, y, 0) };
        foreach (var item in arr)
        {
            if (data.IsWalkable(item.x, item.y))
                proposedLocations.Add(new UnitNavigationNode() { Cell = item });
        }
        return proposedLocations;
    }
    /// <summary>
    /// Manhattan distance in cells: from (1,2) to (4,0) it is 3 + 2 = 5.
    /// </summary>
    private static int ComputeHScore(int x, int y, int targetX, int targetY)
    {
        return Mathf.Abs(targetX - x) + Mathf.Abs(targetY - y);
    }
}

/// <summary>
/// A serializable list type, used both for the returned path and for the open list.
/// </summary>
[System.Serializable]
public class UnitNavigationNodes : List<UnitNavigationNode>
{
}

[System.Serializable]
public class UnitNavigationNode
{
    /// <summary>
    /// The world point a unit heads to for this waypoint: the exact start or goal at the ends, and
    /// a cell centre elsewhere.
    /// </summary>
    public Vector3 Target;
    public Vector3Int Cell;
    /// <summary>
    /// F = G + H, the key the open list is ordered by.
    /// </summary>
    public int F;
    /// <summary>
    /// Steps from the start along the Parent links.
    /// </summary>
    public int G;
    public int H;
    /// <summary>
    /// The previous node on the best route found; it is null for the start.
    /// </summary>
    public UnitNavigationNode Parent;
}
