/*
 * Per-room grid of Tile flags stored as a flat row-major array (index y * Width + x) so it
 * serialises to JSON. It converts to and from a [x, y] array, renders fog and fog-of-war textures,
 * and paints unit tiles into the shared pathfinding texture built by RoomGridGraph.
 */
using UnityEngine;

namespace LordeTo
{
    [System.Serializable] // For json
    public class RoomMark
    {
        /// <summary>
        /// One tile spans 0.16 world units, so WorldSize for 20 × 10 tiles is 3.2 × 1.6.
        /// </summary>
        public const float worldSizePerBlock = 0.16f;
        public int Width, Height;
        public Tile[] Marks;

        /// <summary>
        /// Clear produces this state; RoomGridGraph then uses the room collider's size instead.
        /// </summary>
        public bool Empty { get { return Width == 0 || Height == 0; } }
        public Vector2 WorldSize
        {
            get
            {
                return new Vector2(Width, Height) * worldSizePerBlock;
            }
        }
        
        public RoomMark() { }
        /// <summary>
        /// Dimension 0 of the array is x (Width) and dimension 1 is y (Height).
        /// </summary>
        public RoomMark(Tile[,] array)
        {
            Width = array.GetLength(0);
            Height = array.GetLength(1);
            Marks = new Tile[array.Length];
            for(int y = 0; y < Height; y++)
            {
                for(int x = 0; x < Width; x++)
                {
                    Marks[y * Width + x] = array[x, y];
                }
            }
        }

        public void Clear()
        {
            Width = 0; Height = 0; Marks = null;
        }

        public Tile[,] ToArray()
        {
            var tiles = new Tile[Width, Height];
            for(int y = 0; y < Height; y++)
            {
                for(int x = 0; x < Width; x++)
                {
                    tiles[x, y] = Marks[y * Width + x];
                }
            }
            return tiles;
        }

        /// <summary>
        /// Row y of the marks is written to texture row Height - 1 - y, so mark row 0 is the top;
        /// e.g. with Height 10, y = 0 lands on pixel row 9. Tiles with the TransparentFX flag get
        /// the coloured pixel.
        /// </summary>
        public Texture2D ToFogTexture()
        {
            var green = new Color(1, 0.5f, 0.5f, 1);
            var tex = new Texture2D(Width, Height)
            {
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp
            };
            for(int y = 0; y < Height; y++)
            {
                for(int x = 0; x < Width; x++)
                {
                    var c = (Marks[x + Width * y] & Tile.TransparentFX) > 0 ? green : Color.clear;
                    tex.SetPixel(x, Height - 1 - y, c);
                }
            }
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// Same vertical flip as ToFogTexture; EdgeFog tiles are opaque red and all others
        /// transparent.
        /// </summary>
        public Texture2D ToFogOfWarTex()
        {
            var clear = new Color(0,0,0,0);
            var blocked = new Color(1,0,0,1);
            var tex = new Texture2D(Width, Height)
            {
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp
            };
            for(int y = 0; y < Height; y++)
            {
                for(int x = 0; x < Width; x++)
                {
                    var c = (Marks[x + Width * y] & Tile.EdgeFog) > 0 ? blocked : clear;
                    tex.SetPixel(x, Height - 1 - y, c);
                }
            }
            tex.Apply();
            return tex;
        }

        /// <summary>
        /// center is the room centre and offset its half size, so tile (x, y) is placed from the
        /// room's top-left corner, with y going down. uv is measured from the bounds' top-left
        /// corner. Example: bounds min.x 0, max.y 1.6, center (1.6, 0.8), offset (1.6, 0.8), tile
        /// (2, 3) gives pos (0.32, 1.12) and uv (2, 3).
        /// </summary>
        public void UpdateImage(Texture2D texture, Vector2 center, Vector2 offset, Bounds bounds)
        {
            var anchor = new Vector2(bounds.min.x, bounds.max.y);
            for(int y = 0; y < Height; y++)
            {
                for(int x = 0; x < Width; x++)
                {
                    if((Marks[x + Width * y] & Tile.Unit) != 0)
                    {
                        var pos = center + new Vector2(x, -y) * worldSizePerBlock - new Vector2(offset.x, -offset.y);
                        var uv = new Vector2(pos.x - anchor.x, anchor.y - pos.y) / worldSizePerBlock;
                        // Painting the ceiling, floor and rounded cell absorbs float error, e.g.
                        // uv 2.9999 paints cells 2 and 3.
                        SetPixel(texture, Vector2Int.CeilToInt(uv));
                        SetPixel(texture, Vector2Int.FloorToInt(uv));
                        SetPixel(texture, Vector2Int.RoundToInt(uv));
                    }
                }
            }
            texture.Apply();
        }

        /// <summary>
        /// Cells outside the texture are skipped silently.
        /// </summary>
        private void SetPixel(Texture2D texture, Vector2Int uv)
        {
            if(uv.x >= 0 && uv.x < texture.width && uv.y >= 0 && uv.y < texture.height)
            {
                texture.SetPixel(uv.x, uv.y, Color.red);
            }
        }
    }
}
