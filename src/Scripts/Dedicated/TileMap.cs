/*
 * Tracks which grid cells are walkable as packed cell keys. TileMapMgr builds its set from its own
 * Tilemap. Each TileMapRoom builds a set from its tilemap, hides its renderer, merges its cells
 * into the manager while enabled and removes them when disabled. Keys are stored relative to each
 * map's lowest cell, so merging converts through world cell coordinates. Callers then ask the
 * manager whether a world position or cell is walkable, or ask for a slid position when a step is
 * blocked.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using Mivador;
using System;
using System.Collections.Generic;

/// <summary>
/// 地图数据，单例模式
/// </summary>
public class TileMapMgr : CurrentBaseT<TileMapMgr>
{
    public TileMapRoomData Data = new TileMapRoomData();

    void Awake()
    {
        base.Awake();
        // Init scans the manager's own tiles, so rooms merged later add to this base set.
        Data.Init(GetComponent<Tilemap>());
    }

    public void AddRoomData(TileMapRoomData data)
    {
        Data.AddRoomData(data);
    }

    public void SubstractRoomData(TileMapRoomData data)
    {
        Data.SubstractRoomData(data);
    }
}

public class TileMapRoom : MonoBehaviour
{
    public TileMapRoomData Data = new TileMapRoomData();
    /// <summary>
    /// Unity calls OnEnable before Start. This flag leaves the first merge to Start and lets later
    /// enable and disable toggles add and remove the room.
    /// </summary>
    bool _bInit;
    void Awake()
    {
        Data.Init(GetComponent<Tilemap>());
        var tmr = GetComponent<TilemapRenderer>();
        // The room's tiles only feed walkability data and are not drawn.
        tmr.enabled = false;
    }

    void Start()
    {
        _bInit = true;
        if (TileMapMgr.current != null)
        {
            TileMapMgr.current.AddRoomData(Data);
        }
    }

    void OnEnable()
    {
        if (_bInit)
        {
            if (TileMapMgr.current != null)
            {
                TileMapMgr.current.AddRoomData(Data);
            }
        }
    }

    void OnDisable()
    {
        if (_bInit)
        {
            if (TileMapMgr.current != null)
            {
                // Removal clears each key even where the manager's own tilemap also had a tile
                // there.
                TileMapMgr.current.SubstractRoomData(Data);
            }
        }
    }
}

public class TileMapRoomData
{

    /// <summary>
    /// Each key packs a local offset from _min as x &lt;&lt; 16 | y. For x 3 and y 5 the key is
    /// 196613, and decoding uses key &gt;&gt; 16 and key &amp; 0xFFFF. Offsets with x from 0 to
    /// 32767 and y from 0 to 65535 decode back unchanged.
    /// </summary>
    private HashSet<int> walkable = new HashSet<int>();

    /// <summary>
    /// Lowest cell of the tilemap's bounds. It stays zero when the tilemap is missing or has no
    /// cells.
    /// </summary>
    private Vector2Int _min = Vector2Int.zero;

    //地图数据持有
    Tilemap _tm;
    public Tilemap TM
    {
        get { return _tm; }
        set { _tm = value; }
    }

    /// <summary>
    /// 存储Tilemap区域可行数据
    /// </summary>
    public void Init(Tilemap tm)
    {
        _tm = tm;
        if (_tm == null)
        {
            return;
        }

        BoundsInt bounds = _tm.cellBounds;
        Vector3Int size = bounds.max - bounds.min;
        if (size.x <= 0 || size.y <= 0)
        {
            return;
        }
        _min.x = bounds.xMin;
        _min.y = bounds.yMin;
        Vector3Int node = Vector3Int.zero;

        // Visits every cell in the bounds and records those holding any tile, keyed by offset from
        // the lowest corner.
        for (int i = 0; i < size.x; ++i)
        {
            for (int j = 0; j < size.y; ++j)
            {
                node.x = i + bounds.xMin;
                node.y = j + bounds.yMin;

                if (_tm.GetTile(node) != null)
                {
                    //有平铺贴图
                    int key = i << 16;
                    key |= j; 
                    walkable.Add(key);
                }
            }
        }
    }

    /// <summary>
    /// 追加另一个区域的数据
    /// </summary>
    /// <param name="anotherData"></param>
    public void AddRoomData(TileMapRoomData anotherData)
    {
        foreach (int key in anotherData.walkable)
        {
            // Decodes the other map's local key and adds its minimum to get the world cell.
            // MarkWalkable then subtracts this map's minimum.
            MarkWalkable((key >> 16) + anotherData._min.x, (key & 0xFFFF) + anotherData._min.y, true);
        }
    }

    public void SubstractRoomData(TileMapRoomData anotherData)
    {
        foreach (int key in anotherData.walkable)
        {
            MarkWalkable((key >> 16) + anotherData._min.x, (key & 0xFFFF) + anotherData._min.y, false);
        }
    }

    public int GetKeyFromLocalCell(int x, int y)
    {
        int key = x << 16;
        key |= y;
        return key;
    }

    public int GetKeyFromWorldCell(int x, int y)
    {
        x -= _min.x;
        y -= _min.y;
     
        int key = x << 16;
        key |= y;
        return key;
    }

    /// <summary>
    /// 世界格子坐标标记
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="isWalkable"></param>
    public void MarkWalkable(int x, int y, bool isWalkable)
    {
        // current is world
        x -= _min.x;
        y -= _min.y;

        // Cells below or left of this map's minimum can't be keyed and are ignored. There is no
        // upper limit, so merged rooms may extend past this map's own bounds.
        if (x < 0 || y < 0)
        {
            return;
        }
        int key = GetKeyFromLocalCell(x, y);
        if (isWalkable)
        {
            walkable.Add(key);
        }
        else
        {
            walkable.Remove(key);
        }
    }

    /// <summary>
    /// 世界格子坐标是否可行走
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    public bool IsWalkable(int x, int y)
    {
        // current is world
        x -= _min.x;
        y -= _min.y;
        if (x < 0 || y < 0)
        {
            return false;
        }
        int key = GetKeyFromLocalCell(x, y);
        return walkable.Contains(key);
    }

    public Vector2Int MinimalPoint()
    {
        return _min;
    }

    public Vector3Int WorldToCell(Vector3 posWorld)
    {
        return _tm.WorldToCell(posWorld);
    }

    public Vector3 CellToWorld(Vector3Int posCell)
    {
        return _tm.CellToWorld(posCell);
    }

    public bool IsWalkable(Vector3Int cellWorld)
    {
        return IsWalkable(cellWorld.x, cellWorld.y);
    }

    /// <summary>
    /// Needs Init to have stored a Tilemap, because the conversion goes through _tm.
    /// </summary>
    public bool IsWalkable(Vector3 posWorld)
    {
        Vector3Int cellWorld = _tm.WorldToCell(posWorld);
        return IsWalkable(cellWorld.x, cellWorld.y);
    }

    /// <summary>
    /// 提供世界坐标，一个角色可行走的位置
    /// </summary>
    /// <param name="worldSpaceCurPos"></param>
    /// <param name="delta"></param>
    /// <returns></returns>
    public Vector3 SuggestedWalkablePos(Vector3 worldSpaceCurPos, Vector3 delta)
    {
        float deltaL = delta.magnitude;
        if (deltaL <= 0.00001f)
        { // no delta
            return worldSpaceCurPos;
        }
        // Only the end point is tested, not the cells crossed on the way.
        if (IsWalkable(worldSpaceCurPos + delta))
        { // enough, correct situation
            return worldSpaceCurPos + delta;
        }

        // Not enough, wall woould occur.
        Vector2 sign = new Vector2(Mathf.Sign(delta.x) * deltaL, Mathf.Sign(delta.y) * deltaL);
        // An axis with zero movement is never tried.
        bool bX = Mathf.Abs(delta.x) > 0.0f ? IsWalkable(worldSpaceCurPos + new Vector3(sign.x, 0, 0)) : false;
        bool bY = Mathf.Abs(delta.y) > 0.0f ? IsWalkable(worldSpaceCurPos + new Vector3(0, sign.y, 0)) : false;
        if (bX && bY)
        { // half enough
            if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
            {
                return worldSpaceCurPos + new Vector3(sign.x, 0, 0);
            }
            else
            {
                return worldSpaceCurPos + new Vector3(0, sign.y, 0);
            }
        }
        if (bX)
        { // only x direction
            return worldSpaceCurPos + new Vector3(sign.x, 0, 0);
        }
        if (bY)
        { // only y direction
            return worldSpaceCurPos + new Vector3(0, sign.y, 0);
        }
        return worldSpaceCurPos; // unable to move
    }
}
