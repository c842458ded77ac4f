/*
 * Blocks pathfinding under this object: one frame after start, it marks each tile-map cell covered
 * by its 2D collider's bounds as unwalkable, then destroys its own game object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using Mivador;


public class TileMapBlockArea : MonoBehaviour
{
	// Use this for initialization
	IEnumerator Start ()
    {
        yield return null; // need for getting all collider

        Collider2D cd = GetComponent<Collider2D>();

        if(cd != null)
        {
            Vector3 min = cd.bounds.min;
            Vector3 max = cd.bounds.max;

            Vector3Int gridmin = TileMapMgr.current.Data.WorldToCell(min);
            Vector3Int gridmax = TileMapMgr.current.Data.WorldToCell(max);

            // Both loops are inclusive, so the cells holding the bounds' corners are blocked as
            // well.
            for(int x = gridmin.x;x<=gridmax.x;++x)
            {
                for(int y = gridmin.y; y<=gridmax.y;++y)
                {
                    TileMapMgr.current.Data.MarkWalkable(x, y, false);
                }
            }
        }

        Destroy(this.gameObject);
    }
}
