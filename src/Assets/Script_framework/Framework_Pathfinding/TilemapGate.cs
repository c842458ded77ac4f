/*
 * Makes the cells painted on this object's tilemap unwalkable while the component is enabled, and
 * walkable again when it is disabled; its renderer is hidden at wake-up. The first marking waits
 * one frame in Start. The _init flag stops OnEnable from marking before then, since Unity calls
 * OnEnable before Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using Mivador;

public class TilemapGate : MonoBehaviour {

    void Awake()
    {
        var r = GetComponent<Renderer>();
        r.enabled = false;
    }

    bool _init;
	// Use this for initialization
	IEnumerator Start () {
        yield return null;
        _init = true;
        UpdateWalkableArea(false);
    }
	
    void OnEnable()
    {
        if (!_init)
            return;
        UpdateWalkableArea(false);
    }

    void OnDisable()
    {
        UpdateWalkableArea(true);
    }

    void UpdateWalkableArea(bool isWalkable)
    {
        Tilemap tilemap = GetComponent<Tilemap>();
        TileMapRoom tmRoom = GetComponentInParent<TileMapRoom>();

        if (tilemap == null || tmRoom == null)
            return;
        BoundsInt bounds = tilemap.cellBounds;
        Vector3Int size = bounds.max - bounds.min;
        if(size.x<=0 || size.y <= 0)
        {
            return;
        }

        // The loops walk every cell of cellBounds but change only cells that hold a tile. Without
        // a Tilemap or a parent TileMapRoom, nothing is marked.
        Vector3Int offset = Vector3Int.zero;

        for (int i = 0; i < size.x; ++i)
        {
            for (int j = 0; j < size.y; ++j)
            {
                offset.x = i + bounds.xMin;
                offset.y = j + bounds.yMin;
                TileBase tile = tilemap.GetTile(offset);
   
                if(tile != null)
                {
                    TileMapMgr.current.Data.MarkWalkable(offset.x, offset.y, isWalkable);
                }
            }
        }
    }
}
