/*
 * Places leaf decorations along the outline of a generated room and frames the room with black
 * fill blocks. detectEdge collects the world positions of boundary cells from the room's mark
 * grid. quickSort orders them by direction around the room's center, and the loop places prefabs
 * rotated to face along each point's normal. The edge points' bounding box goes to the parent's
 * edgeMoveController. The origin and edgePos fields carry state between these steps within one
 * call.
 */
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using LordeTo;
using UnityEngine;

public class DrawEdgeDecoration
{
    private static DrawEdgeDecoration instance = null;
    public List<GameObject> decorations;
    public float decorateSize = 2f;
    private static List<GameObject> prefabs;
    private static string prefabPrefix = "leaf_shadow_";

    /// <summary>
    /// World size of one mark-grid cell, used to turn cell indices into positions.
    /// </summary>
    private const float MAP_UNIT_SIZE = 0.16f;

    private GameObject fillBlackPrefab;
    private List<Vector2> edgePos;
    private Vector2 origin;
    private float decorateOffset = 0.2f;

    private DrawEdgeDecoration()
    {
        edgePos = new List<Vector2>();
        prefabs = new List<GameObject>();
        decorations = new List<GameObject>();
        fillBlackPrefab = Resources.Load<GameObject>("EdgeDecorate/prefab/fillBlack");
    }

    public static DrawEdgeDecoration GetInstance()
    {
        if (instance == null)
        {
            instance = new DrawEdgeDecoration();
        }

        return instance;
    }

    /// <summary>
    /// Expects mark.Marks laid out row by row with mark.Width cells per row, and Parent placed at
    /// the room's center; any exception while placing is caught and logged, and objects created so
    /// far remain.
    /// </summary>
    public void DrawDecoration(RoomMark mark, GameObject Parent)
    {
        if (ProceduralDungeon.LayoutMgr.Config && ProceduralDungeon.LayoutMgr.Config.FacadeLeaves != null)
        {
            // Prefabs from the layout config replace the list when present; otherwise the earlier
            // list, empty after construction, stays in use.
            prefabs = ProceduralDungeon.LayoutMgr.Config.FacadeLeaves.ToList();
        }
        

        if (prefabs.Count == 0)
        {
            Debug.LogError("empty facade prefab list!");
            return;
        }

        try
        {
            if (mark.Marks.Length == 0)
            {
                return;
            }

            origin = new Vector2(Parent.gameObject.transform.position.x, Parent.gameObject.transform.position.y);
            detectEdge(mark, Parent);
            var edgeArray = edgePos.ToArray();

            // Sorting by direction around origin replaces the row-by-row scan order with an order
            // around the room, which calcDir relies on when it uses each point's list neighbours.
            quickSort(ref edgePos, 0, edgePos.Count - 1);
            if (edgePos.Count > 0)
            {
                Vector2 prePosition = edgePos[0];
                // The bounding box starts at the first point and grows over every edge point,
                // including those skipped below for spacing.
                float top = edgePos[0].y;
                float bottom = edgePos[0].y;
                float left = edgePos[0].x;
                float right = edgePos[0].x;
                int prefabIndex = 0;
                for (int i = 0; i < edgePos.Count; i++)
                {
                    if (edgePos[i].y > top)
                    {
                        top = edgePos[i].y;
                    }

                    if (edgePos[i].y < bottom)
                    {
                        bottom = edgePos[i].y;
                    }

                    if (edgePos[i].x < left)
                    {
                        left = edgePos[i].x;
                    }

                    if (edgePos[i].x > right)
                    {
                        right = edgePos[i].x;
                    }


                    // prePosition starts at the first point, whose distance to itself is 0, so
                    // that point gets no decoration; later points within 0.2 of the last placed
                    // one are skipped too.
                    if (Vector2.Distance(edgePos[i], prePosition) < decorateOffset)
                    {
                        continue;
                    }

                    // The list is treated as a closed loop: the first point uses the last as its
                    // previous neighbour, and the last uses the first as its next.
                    Vector2 newDir = calcDir(i - 1 >= 0 ? edgePos[i - 1] : edgePos[edgePos.Count - 1],
                        i + 1 >= edgePos.Count ? edgePos[0] : edgePos[i + 1]);
                    // The normal becomes a z rotation where 0 degrees means pointing up: a normal
                    // of (0, 1) gives Atan2(0, 1) = 0, and (-1, 0) gives 90.
                    float angle = Mathf.Atan2(-newDir.x, newDir.y) *
                                  Mathf.Rad2Deg;
                    prePosition = edgePos[i];
                    prefabIndex = prefabIndex % prefabs.Count;
                    GameObject go = MonoBehaviour.Instantiate(prefabs[prefabIndex]);

                    var size = go.GetComponent<SpriteRenderer>().size;
                    var scaleRate = Random.Range(-0.2f, 0.2f); //-0.2 ~ 0.2
                    // Each decoration is pushed along its normal by up to 20 percent of its sprite
                    // size either way, so a 1-unit-tall sprite with normal (0, 1) ends between 0.2
                    // below and 0.2 above the edge point.
                    go.transform.position = new Vector3(edgePos[i].x + newDir.x * size.x * scaleRate,
                        edgePos[i].y + newDir.y * size.y * scaleRate, Parent.transform.position.z);
                    go.transform.rotation = Quaternion.Euler(0, 0, angle);
                    go.transform.SetParent(Parent.transform, true);

                    Vector3 origScale = go.transform.localScale;
                    float direction = Random.Range(1.5f, 2f);
                    go.transform.localScale = origScale * direction;
                    go.name = i.ToString();

                    prefabIndex += 1;
                    decorations.Add(go);
                }

                //可移动摄像机的逻辑
                var edgePositionController = Parent.GetComponent<edgeMoveController>();
                if (edgePositionController != null)
                {
                    // The edge points' extremes are passed on as up, down, left and right; the
                    // controller insets them by its own offsets.
                    edgePositionController.SetBoundary(top, bottom, left, right);
                }

                //添加外围黑色背景
                DrawEdgeFillBlack(mark.WorldSize, Parent);
            }
        }
        catch (System.Exception e)
        {
            Debug.Log("{0} Exception caught." + e.ToString());
        }
    }

    /// <summary>
    /// Surrounds the room's world rectangle with four side strips and four corner squares, each
    /// centred half its thickness outside the room edge.
    /// </summary>
    private void DrawEdgeFillBlack(Vector2 size, GameObject Parent)
    {
        Vector2 origin = new Vector2(Parent.transform.position.x, Parent.transform.position.y);
        float moveOffset = 1.1f;
        float rectangleOffset = 5f;
        // Thickness is at least 5: with moveOffsetValue 0.3 the first term is 0.66, so 5 wins, and
        // a room 10 wide centred at x 0 gets its left strip centred at -7.5.
        float widthOffset = Mathf.Max(edgeMoveController.moveOffsetValue * 2 * moveOffset, rectangleOffset);
        float heightOffset = Mathf.Max(edgeMoveController.moveOffsetValue * 2 * moveOffset, rectangleOffset);

        CreateFillBlackBlock(new Vector2(widthOffset, size.y),
            new Vector2(origin.x - size.x * 0.5f - widthOffset * 0.5f, origin.y), "leftFill", Parent);
        CreateFillBlackBlock(new Vector2(widthOffset, size.y),
            new Vector2(origin.x + size.x * 0.5f + widthOffset * 0.5f, origin.y), "rightFill", Parent);
        CreateFillBlackBlock(new Vector2(size.x, heightOffset),
            new Vector2(origin.x, origin.y + size.y * 0.5f + heightOffset * 0.5f), "upFill", Parent);
        CreateFillBlackBlock(new Vector2(size.x, heightOffset),
            new Vector2(origin.x, origin.y - size.y * 0.5f - heightOffset * 0.5f), "downFill", Parent);
        CreateFillBlackBlock(new Vector2(widthOffset, heightOffset),
            new Vector2(origin.x - size.x * 0.5f - widthOffset * 0.5f, origin.y + size.y * 0.5f + heightOffset * 0.5f),
            "leftUpFill", Parent);
        CreateFillBlackBlock(new Vector2(widthOffset, heightOffset),
            new Vector2(origin.x - size.x * 0.5f - widthOffset * 0.5f, origin.y - size.y * 0.5f - heightOffset * 0.5f),
            "leftUpFill", Parent);
        CreateFillBlackBlock(new Vector2(widthOffset, heightOffset),
            new Vector2(origin.x + size.x * 0.5f + widthOffset * 0.5f, origin.y + size.y * 0.5f + heightOffset * 0.5f),
            "rightUpFill", Parent);
        CreateFillBlackBlock(new Vector2(widthOffset, heightOffset),
            new Vector2(origin.x + size.x * 0.5f + widthOffset * 0.5f, origin.y - size.y * 0.5f - heightOffset * 0.5f),
            "rightDownFill", Parent);
    }

    /// <summary>
    /// Scales one fill block to the given width and height at the parent's depth;
    /// worldPositionStays keeps that placement after reparenting.
    /// </summary>
    private void CreateFillBlackBlock(Vector2 scale, Vector2 position, string name, GameObject Parent)
    {
        GameObject go = MonoBehaviour.Instantiate(fillBlackPrefab);
        go.transform.localScale = new Vector3(scale.x, scale.y, 1);
        go.transform.position = new Vector3(position.x, position.y, Parent.transform.position.z);
        go.name = "leftFill";
        go.transform.SetParent(Parent.transform, true);
    }

    /// <summary>
    /// Returns the unit normal of the segment from pos2 to pos1, since crossing (0, 0, -1) with (x,
    /// y, 0) gives (y, -x, 0). For pos1 (0, 0) and pos2 (1, 0) the line is (-0.5, 0) and the result
    /// is (0, 1).
    /// </summary>
    private Vector2 calcDir(Vector2 pos1, Vector2 pos2)
    {
        Vector2 ret;
        ret.x = 0;
        ret.y = 0;
        Vector3 normal = new Vector3(0, 0, -1); //设备平面的法向量
        Vector2 mid = (pos1 + pos2) * 0.5f;
        Vector3 line = new Vector3(pos1.x - mid.x, pos1.y - mid.y, 0);
        Vector3 cross = Vector3.Cross(normal, line.normalized);
        ret.x = cross.normalized.x;
        ret.y = cross.normalized.y;
        return ret;
    }

    /// <summary>
    /// In-place two-index quicksort around the middle element, with CrossCompare as the less-than
    /// test; it returns at once for ranges of fewer than two elements.
    /// </summary>
    private void quickSort(ref List<Vector2> array, int start, int end)
    {
        if (start >= end || array.Count <= 0)
        {
            return;
        }

        // 初始数组下标
        int startIdx = start, endIdx = end;

        // 数组中间元素值
        int midIdx = (start + end) / 2;
        Vector2 midValue = array[midIdx];

        while (startIdx <= endIdx)
        {
            // array[startIdx] < mid向前搜索
            while (CrossCompare(array[startIdx], midValue))
            {
                startIdx++;
            }

            // mid > array[endIdx]向后搜索
            while (CrossCompare(midValue, array[endIdx]))
            {
                endIdx--;
            }

            // startIdx <= endIdx条件成立 即两边下标交错，左边>=右边 则交换
            if (startIdx <= endIdx)
            {
                Vector2 tmp = array[startIdx];
                array[startIdx] = array[endIdx];
                array[endIdx] = tmp;
                startIdx++;
                endIdx--;
            }
        }

        // 递归调用
        quickSort(ref array, start, endIdx);
        quickSort(ref array, startIdx, end);
    }

    private float cross(float x1, float y1, float x2, float y2)
    {
        return x1 * y2 - x2 * y1;
    }

    private float cmp2(Vector2 a, Vector2 b, Vector2 c)
    {
        float x1 = b.x - a.x;
        float y1 = b.y - a.y;
        float x2 = c.x - a.x;
        float y2 = c.y - a.y;
        return this.cross(x1, y1, x2, y2);
    }

    /// <summary>
    /// cmp2 is the cross product of (pos1 - origin) and (pos2 - origin), and when it is positive
    /// pos1 sorts first: origin (0, 0), pos1 (1, 0), pos2 (0, 1) gives 1. Collinear points sort by
    /// smaller x first, or by larger x when both lie left of origin.
    /// </summary>
    private bool CrossCompare(Vector2 pos1, Vector2 pos2)
    {
        if (cmp2(origin, pos1, pos2) == 0)
        {
            if (pos1.x < origin.x && pos2.x < origin.x)
            {
                return pos1.x > pos2.x;
            }

            return pos1.x < pos2.x;
        }

        return cmp2(origin, pos1, pos2) > 0;
    }

    /// <summary>
    /// A cell counts as edge when its mark has the 4 flag set and a neighbour has that flag clear.
    /// The neighbour counts only when its coordinates pass the range test and its index lies inside
    /// Marks. Edge cells are added in row-major order.
    /// </summary>
    private void detectEdge(RoomMark mark, GameObject Parent)
    {
        edgePos.Clear();
        int height = mark.Height;
        int width = mark.Width;
        Vector2 leftTop = new Vector2(Parent.transform.position.x - mark.WorldSize.x * 0.5f,
            Parent.transform.position.y + mark.WorldSize.y * 0.5f);
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                Vector2Int[] dirs = new Vector2Int[8];
                dirs[0] = new Vector2Int(0, 1); //上
                dirs[1] = new Vector2Int(0, -1); //下
                dirs[2] = new Vector2Int(-1, 0); //左
                dirs[3] = new Vector2Int(1, 0); //右
                dirs[4] = new Vector2Int(-1, 1); //左上
                dirs[5] = new Vector2Int(1, 1); //右上
                dirs[6] = new Vector2Int(-1, -1); //左下
                dirs[7] = new Vector2Int(1, -1); //右下
                bool isEdge = false;
                int arrayCount = Mathf.Min(8, dirs.Length);
                for (int i = 0; i < arrayCount; ++i)
                {
                    Vector2Int testPos = new Vector2Int(x, y) + dirs[i];
                    if (testPos.x <= width && testPos.x >= 0 && testPos.y <= height && testPos.y >= 0)
                    {
                        if (testPos.y * width + testPos.x < mark.Marks.Length && y * width + x < mark.Marks.Length &&
                            ((byte)mark.Marks[testPos.y * width + testPos.x] & 4) <= 0 &&
                            ((byte)mark.Marks[y * width + x] & 4) > 0)
                        {
                            isEdge = true;
                            break;
                        }
                    }
                }

                if (isEdge)
                {
                    Vector2 worldPos = IndexToWorldPos(leftTop, new Vector2Int(x, y));
                    edgePos.Add(worldPos);
                }
            }
        }
    }

    /// <summary>
    /// Columns run right and rows run down from mapOrigin, 0.16 units per cell: index (10, 5) maps
    /// to mapOrigin + (1.6, -0.8).
    /// </summary>
    private Vector2 IndexToWorldPos(Vector2 mapOrigin, Vector2Int index)
    {
        return new Vector2(mapOrigin.x + index.x * MAP_UNIT_SIZE, mapOrigin.y - index.y * MAP_UNIT_SIZE);
    }
}
