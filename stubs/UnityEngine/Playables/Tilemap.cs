// Stand-in for UnityEngine.Grid/GridLayout and UnityEngine.Tilemaps: a Tilemap really stores its tiles
// by cell (bounds grow as tiles are set), and converts world <-> cell through its transform and the
// parent Grid's cell size. The renderer only keeps its settings.
using System.Collections.Generic;
using UnityEngine.Tilemaps;

namespace UnityEngine
{
    public class GridLayout : Behaviour
    {
        public Vector3 cellSize { get { return CellSize; } }
        internal virtual Vector3 CellSize { get { return Vector3.one; } }

        public Vector3Int WorldToCell(Vector3 worldPosition)
        {
            Vector3 local = transform.InverseTransformPoint(worldPosition), size = cellSize;
            return new Vector3Int(Mathf.FloorToInt(local.x / size.x), Mathf.FloorToInt(local.y / size.y), Mathf.FloorToInt(local.z / (size.z == 0 ? 1 : size.z)));
        }

        public Vector3 CellToWorld(Vector3Int cellPosition)
        {
            Vector3 size = cellSize;
            return transform.TransformPoint(new Vector3(cellPosition.x * size.x, cellPosition.y * size.y, cellPosition.z * size.z));
        }
    }

    public sealed class Grid : GridLayout
    {
        public new Vector3 cellSize { get; set; } = Vector3.one;
        internal override Vector3 CellSize { get { return cellSize; } }
    }
}

namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : ScriptableObject { }

    public class Tile : TileBase
    {
        public Sprite sprite { get; set; }
    }

    public sealed class Tilemap : GridLayout
    {
        readonly Dictionary<Vector3Int, TileBase> m_Tiles = new Dictionary<Vector3Int, TileBase>();
        BoundsInt m_Bounds;

        internal override Vector3 CellSize
        {
            get { var grid = gameObject != null ? GetComponentInParent<Grid>() : null; return grid != null ? grid.cellSize : Vector3.one; }
        }

        public BoundsInt cellBounds { get { return m_Bounds; } }

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null) { m_Tiles.Remove(position); return; }
            m_Tiles[position] = tile;
            if (m_Bounds.size.x == 0 || m_Bounds.size.y == 0 || m_Bounds.size.z == 0) { m_Bounds = new BoundsInt(position, Vector3Int.one); return; }
            var min = Vector3Int.Min(m_Bounds.min, position);
            var max = Vector3Int.Max(m_Bounds.max, position + Vector3Int.one);
            m_Bounds.SetMinMax(min, max);
        }

        public TileBase GetTile(Vector3Int position) { return m_Tiles.TryGetValue(position, out var t) && t != null ? t : null; }
        public bool HasTile(Vector3Int position) { return GetTile(position) != null; }
        public Sprite GetSprite(Vector3Int position) { return (GetTile(position) as Tile)?.sprite; }
    }

    /// <summary>
    /// This renderer draws nothing, while Unity's TilemapRenderer draws the tiles of the Tilemap on
    /// its GameObject.
    /// </summary>
    public sealed class TilemapRenderer : Renderer { }
}
