/*
 * Merges the tile-based shadow grids of placed dungeon rooms into one grid that covers their joint
 * bounding box, then builds a fog-of-war sprite and an obstacle camera sized to that box. Each
 * room becomes a boundaryData: world-space corners plus a RoomMark grid with 0.16 world units per
 * tile and row 0 at the top. Rooms are folded in pairs, with each new room combined with the
 * running result; GetCombineBoundaryData gives the box and GetTileValue gives each cell.
 * DrawEdgeFogOfWar smooths stray shadow cells with cleanFog before handing the grid to the fog
 * renderer, and the callers store the resulting object on every room. ClearExitShadow works
 * separately on an existing grid, removing shadow around one exit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ProceduralDungeon
{
    /// <summary>
    /// Holds no fields besides the shared instance, so all working state travels in the
    /// boundaryData values passed between its methods.
    /// </summary>
    public class ShadowMapCombiner
    {
        #region attribute


        /// <summary>
        /// Axis-aligned world-space box of one room or of several merged rooms, with world y
        /// growing upward, plus the tile grid that covers it.
        /// </summary>
        public struct boundaryData
        {
            /// <summary>
            /// Room name; CombineTwoRoom joins names with underscores, while CombineShadowMap(List)
            /// overwrites that with a plain concatenation.
            /// </summary>
            public string name;
            public Vector2 center;
            /// <summary>
            /// Top-left corner, equal to leftUp wherever this class sets it; tile offsets and exit
            /// indices are measured from here.
            /// </summary>
            public Vector2 origin;
            /// <summary>
            /// World-unit extent; dividing by 0.16 and flooring gives the tile count, so 3.2 gives
            /// 20 columns.
            /// </summary>
            public float width;
            public float height;
            public Vector2 leftUp;
            public Vector2 leftBottom;
            public Vector2 rightUp;
            public Vector2 rightBottom;
            /// <summary>
            /// Tile flag grid stored row by row at index y * Width + x, with row 0 along the top
            /// edge of the box.
            /// </summary>
            public LordeTo.RoomMark marks;
        }

        /// <summary>
        /// Created on the first GetInstance call and reused afterwards.
        /// </summary>
        private static ShadowMapCombiner instance;

        public static ShadowMapCombiner GetInstance()
        {
            if (instance == null)
            {
                instance = new ShadowMapCombiner();
            }
            return instance;
        }

        /// <summary>
        /// Removes shadow in a square around one exit of a grid and wipes the connected exit cells
        /// reached from it. Returns at once when the box has zero width or height. The edits go
        /// into the Marks entries of tileMap's grid.
        /// </summary>
        public void ClearExitShadow(LordeTo.RoomExit targetExit, ref boundaryData tileMap)
        {
            if (tileMap.width == 0 || tileMap.height == 0)
                return;
            // The door object's position is used when one is assigned; otherwise the exit's own
            // Position is used.
            Vector3 exitPosition = targetExit.DoorPosition
                ? targetExit.DoorPosition.transform.position
                : targetExit.Position;
            // Top-left corner rebuilt from the box centre and the grid's own WorldSize. Index x
            // grows rightward and y downward, so an origin of (0, 2) and an exit at (0.5, 1.5)
            // give floor(0.5 / 0.16) = 3 on each axis, index (3, 3).
            Vector2 worldOriginPos = new Vector2(tileMap.center.x - tileMap.marks.WorldSize.x * 0.5f,
                tileMap.center.y + tileMap.marks.WorldSize.y * 0.5f);
            //exit 相对在tileMap中index
            Vector2Int tileMapIndex = new Vector2Int(
                Mathf.FloorToInt(Mathf.Abs(worldOriginPos.x - exitPosition.x) / 0.16f),
                Mathf.FloorToInt(Mathf.Abs(worldOriginPos.y - exitPosition.y) / 0.16f));
            // Twelve tiles on each side makes a 25 by 25 window centred on the exit;
            // outTileMapRange skips cells beyond the grid, so an exit near an edge gets a clipped
            // window.
            int fogRange = 12;
            int iterateYMin = tileMapIndex.y - fogRange;
            int iterateYMax = tileMapIndex.y + fogRange;
            int iterateXMin = tileMapIndex.x - fogRange;
            int iterateXMax = tileMapIndex.x + fogRange;
            // In each column of the window, the topmost cell carrying both Shadow and Exit seeds a
            // flood fill. The break leaves only the row loop, so every column can start its own
            // fill.
            for (int i = iterateXMin; i <= iterateXMax; i++)
            {
                for (int j = iterateYMin; j <= iterateYMax; j++)
                {
                    if (outTileMapRange(new Vector2Int(i, j), ref tileMap))
                        continue;
                    if ((tileMap.marks.Marks[j * tileMap.marks.Width + i] & LordeTo.Tile.Shadow) > 0 &&
                        (tileMap.marks.Marks[j * tileMap.marks.Width + i] & LordeTo.Tile.Exit) > 0)
                    {
                        tileMap.marks.Marks[j * tileMap.marks.Width + i] = LordeTo.Tile.Test;
                        SearchAllExit(ref tileMap, new Vector2Int(i, j));
                        break;
                    }
                }
            }

            // Second pass drops the Shadow bit from every shadowed cell in the window, whatever
            // its other flags; XOR runs only after the bit is confirmed set, so it acts as a
            // clear.
            for (int i = iterateXMin; i <= iterateXMax; i++)
            {
                for (int j = iterateYMin; j <= iterateYMax; j++)
                {
                    if (outTileMapRange(new Vector2Int(i, j), ref tileMap))
                        continue;
                    if ((tileMap.marks.Marks[j * tileMap.marks.Width + i] & LordeTo.Tile.Shadow) > 0)
                    {
                        tileMap.marks.Marks[j * tileMap.marks.Width + i] ^= LordeTo.Tile.Shadow;
                    }
                }
            }
        }

        /// <summary>
        /// Breadth-first walk over 8-connected cells carrying both Shadow and Exit. When a dequeued
        /// cell has at least one such neighbour, the dequeued cell itself, not the neighbour, is
        /// set to None, and the neighbour is queued unless it is already waiting. A cell without
        /// such neighbours keeps its flags. A cell queues neighbours only while it is being
        /// cleared, and a cleared cell fails isExit and is never queued again, so the loop ends.
        /// </summary>
        void SearchAllExit(ref boundaryData tileMap, Vector2Int startPos)
        {
            var queue = new Queue<Vector2Int>();
            queue.Enqueue(startPos);
            while (queue.Count > 0)
            {
                Vector2Int temp = queue.Dequeue();
                // Neighbour order is up, down, left, right, then the four diagonals; y - 1 is the
                // row above because rows count downward from the top.
                if (isExit(ref tileMap, new Vector2Int(temp.x, temp.y - 1)))
                {
                    tileMap.marks.Marks[temp.y * tileMap.marks.Width + temp.x] = LordeTo.Tile.None;
                    if (queue.Contains(new Vector2Int(temp.x, temp.y - 1)) == false)
                        queue.Enqueue(new Vector2Int(temp.x, temp.y - 1));
                }

                if (isExit(ref tileMap, new Vector2Int(temp.x, temp.y + 1)))
                {
                    tileMap.marks.Marks[temp.y * tileMap.marks.Width + temp.x] = LordeTo.Tile.None;
                    if (queue.Contains(new Vector2Int(temp.x, temp.y + 1)) == false)
                        queue.Enqueue(new Vector2Int(temp.x, temp.y + 1));
                }

                if (isExit(ref tileMap, new Vector2Int(temp.x - 1, temp.y)))
                {
                    tileMap.marks.Marks[temp.y * tileMap.marks.Width + temp.x] = LordeTo.Tile.None;
                    if (queue.Contains(new Vector2Int(temp.x - 1, temp.y)) == false)
                        queue.Enqueue(new Vector2Int(temp.x - 1, temp.y));
                }

                if (isExit(ref tileMap, new Vector2Int(temp.x + 1, temp.y)))
                {
                    tileMap.marks.Marks[temp.y * tileMap.marks.Width + temp.x] = LordeTo.Tile.None;
                    if (queue.Contains(new Vector2Int(temp.x + 1, temp.y)) == false)
                        queue.Enqueue(new Vector2Int(temp.x + 1, temp.y));
                }

                if (isExit(ref tileMap, new Vector2Int(temp.x - 1, temp.y - 1)))
                {
                    tileMap.marks.Marks[temp.y * tileMap.marks.Width + temp.x] = LordeTo.Tile.None;
                    if (queue.Contains(new Vector2Int(temp.x - 1, temp.y - 1)) == false)
                        queue.Enqueue(new Vector2Int(temp.x - 1, temp.y - 1));
                }

                if (isExit(ref tileMap, new Vector2Int(temp.x - 1, temp.y + 1)))
                {
                    tileMap.marks.Marks[temp.y * tileMap.marks.Width + temp.x] = LordeTo.Tile.None;
                    if (queue.Contains(new Vector2Int(temp.x - 1, temp.y + 1)) == false)
                        queue.Enqueue(new Vector2Int(temp.x - 1, temp.y + 1));
                }

                if (isExit(ref tileMap, new Vector2Int(temp.x + 1, temp.y - 1)))
                {
                    tileMap.marks.Marks[temp.y * tileMap.marks.Width + temp.x] = LordeTo.Tile.None;
                    if (queue.Contains(new Vector2Int(temp.x + 1, temp.y - 1)) == false)
                        queue.Enqueue(new Vector2Int(temp.x + 1, temp.y - 1));
                }

                if (isExit(ref tileMap, new Vector2Int(temp.x + 1, temp.y + 1)))
                {
                    tileMap.marks.Marks[temp.y * tileMap.marks.Width + temp.x] = LordeTo.Tile.None;
                    if (queue.Contains(new Vector2Int(temp.x + 1, temp.y + 1)) == false)
                        queue.Enqueue(new Vector2Int(temp.x + 1, temp.y + 1));
                }
            }
        }

        /// <summary>
        /// True only for an in-range cell whose flags include both Shadow and Exit; out-of-range
        /// positions read as false, so callers can probe neighbours past the edge.
        /// </summary>
        bool isExit(ref boundaryData tileMap, Vector2Int pos)
        {
            if (outTileMapRange(pos, ref tileMap))
                return false;
            if ((tileMap.marks.Marks[pos.y * tileMap.marks.Width + pos.x] & LordeTo.Tile.Shadow) > 0 &&
                (tileMap.marks.Marks[pos.y * tileMap.marks.Width + pos.x] & LordeTo.Tile.Exit) > 0) return true;
            return false;
        }

        /// <summary>
        /// Rejects negative coordinates, coordinates at or beyond Width or Height, and any flat
        /// index y * Width + x that runs past the end of Marks.
        /// </summary>
        bool outTileMapRange(Vector2Int pos, ref boundaryData tileMap)
        {
            return pos.x >= tileMap.marks.Width || pos.y >= tileMap.marks.Height ||
                   pos.y * tileMap.marks.Width + pos.x >= tileMap.marks.Marks.Length
                   || pos.x < 0 || pos.y < 0;
        }

        /// <summary>
        /// 合并所有已经生成的房间阴影图
        /// </summary>
        public void CombineShadowMap(Dictionary<RoomConfiguration, LordeTo.Room> wellPlacedRooms)
        {
            // Expects at least one room. The first room's box seeds the fold, and each later room
            // is merged with the running result, with room1 reused as scratch; for rooms A, B and
            // C this gives Combine(C, Combine(A, B)).
            boundaryData room1 = new boundaryData();
            boundaryData room2 = new boundaryData();
            boundaryData result;

            var enumerator = wellPlacedRooms.GetEnumerator();
            enumerator.MoveNext();
            // The first room's transform becomes the parent of the fog object.
            Transform controllerTransform = enumerator.Current.Value.gameObject.transform;
            CreateWorldSizeBoundaryData(enumerator.Current.Value, ref room1);
            if (enumerator.MoveNext())
            {
                CreateWorldSizeBoundaryData(enumerator.Current.Value, ref room2);
                result = CombineTwoRoom(room1, room2);
            }
            else
                result = room1;
            while (enumerator.MoveNext())
            {
                CreateWorldSizeBoundaryData(enumerator.Current.Value, ref room1);
                result = CombineTwoRoom(room1, result);
            }

            GameObject fogOfWarObj = DrawEdgeFogOfWar(result, controllerTransform);
            // A fresh enumerator is needed because the fold has used up the first one.
            enumerator = wellPlacedRooms.GetEnumerator();
            while (enumerator.MoveNext())
            {
                enumerator.Current.Value.fogOfWarGameObj = fogOfWarObj;
            }
        }

        /// <summary>
        /// Only the joint bounding box matters here, so rooms are folded with
        /// GetCombineBoundaryData and no tile grid is built. Expects at least one room; the first
        /// room parents the camera.
        /// </summary>
        public void CreateFireShadowCam(Dictionary<RoomConfiguration, LordeTo.Room> wellPlacedRooms)
        {
            boundaryData room1 = new boundaryData();
            boundaryData room2 = new boundaryData();
            boundaryData result = new boundaryData();

            var enumerator = wellPlacedRooms.GetEnumerator();
            enumerator.MoveNext();
            Transform controllerTransform = enumerator.Current.Value.gameObject.transform;
            CreateWorldSizeBoundaryData(enumerator.Current.Value, ref room1);
            if (enumerator.MoveNext())
            {
                CreateWorldSizeBoundaryData(enumerator.Current.Value, ref room2);
                // The ref overload writes only the box fields of result.
                GetCombineBoundaryData(room1, room2, ref result);
            }
            else
                result = room1;
            while (enumerator.MoveNext())
            {
                CreateWorldSizeBoundaryData(enumerator.Current.Value, ref room1);
                result = GetCombineBoundaryData(room1, result);
            }

            GameObject obstacleCam = Object.Instantiate(Resources.Load("FireShadow/obstacleCamera", typeof(GameObject))) as GameObject;

            // orthographicSize is half the vertical view, so a 6 by 4 box gives size 3 and a view
            // 6 units tall, at least as tall as either side.
            obstacleCam.GetComponent<Camera>().orthographicSize = Mathf.Max(result.width, result.height) / 2f;
            // A disabled camera does not render on its own each frame.
            obstacleCam.GetComponent<Camera>().enabled = false;

            obstacleCam.gameObject.transform.position =
                new Vector3(result.center.x, result.center.y, -15f);
            obstacleCam.GetComponent<ShadowLightEffect>().SetupLightSprite();
            // worldPositionStays true keeps the world placement just set.
            obstacleCam.transform.SetParent(controllerTransform, true);
        }

        /// <summary>
        /// 合并所有已经生成的房间阴影图
        /// </summary>
        public boundaryData CombineShadowMap(List<LordeTo.Room> roomList)
        {
            // Returns the merged box and grid without drawing anything; DrawTileMapEdgeFog takes
            // the result. Expects a non-empty list, and a single room's own box and grid come back
            // as they are.
            boundaryData room1 = new boundaryData();
            boundaryData room2 = new boundaryData();
            boundaryData result = new boundaryData();
            string nameStr = "";

            var enumerator = roomList.GetEnumerator();
            if (roomList.Count == 1)
            {
                CreateWorldSizeBoundaryData(roomList[0], ref result);
                Transform controllerTransform = roomList[0].gameObject.transform;
                nameStr = roomList[0].name;
            }
            else
            {
                enumerator.MoveNext();
                Transform controllerTransform = enumerator.Current.gameObject.transform;
                CreateWorldSizeBoundaryData(enumerator.Current, ref room1);
                // Names are appended without a separator; this string later replaces the
                // underscore-joined name that CombineTwoRoom builds.
                nameStr += enumerator.Current.name;
                enumerator.MoveNext();
                CreateWorldSizeBoundaryData(enumerator.Current, ref room2);
                nameStr += enumerator.Current.name;
                // Later rooms are folded into the running result one at a time, with room1 reused
                // as scratch.
                result = CombineTwoRoom(room1, room2);
                while (enumerator.MoveNext())
                {
                    CreateWorldSizeBoundaryData(enumerator.Current, ref room1);
                    result = CombineTwoRoom(room1, result);
                    nameStr += enumerator.Current.name;
                }
            }

            result.name = nameStr;
            return result;
        }

        /// <summary>
        /// Same camera setup as the dictionary overload, parented to the list's first room; a
        /// one-room list uses that room's box directly.
        /// </summary>
        public void CreateFireShadowCam(List<LordeTo.Room> roomList)
        {
            boundaryData room1 = new boundaryData();
            boundaryData room2 = new boundaryData();
            boundaryData result = new boundaryData();
            Transform controllerTransform;

            var enumerator = roomList.GetEnumerator();
            if (roomList.Count == 1)
            {
                CreateWorldSizeBoundaryData(roomList[0], ref result);
                controllerTransform = roomList[0].gameObject.transform;
            }
            else
            {
                enumerator.MoveNext();
                controllerTransform = enumerator.Current.gameObject.transform;
                CreateWorldSizeBoundaryData(enumerator.Current, ref room1);
                enumerator.MoveNext();
                CreateWorldSizeBoundaryData(enumerator.Current, ref room2);
                GetCombineBoundaryData(room1, room2, ref result);
                while (enumerator.MoveNext())
                {
                    CreateWorldSizeBoundaryData(enumerator.Current, ref room1);
                    result = GetCombineBoundaryData(room1, result);
                }
            }

            GameObject obstacleCam = Object.Instantiate(Resources.Load("FireShadow/obstacleCamera", typeof(GameObject))) as GameObject;

            obstacleCam.GetComponent<Camera>().orthographicSize = Mathf.Max(result.width, result.height) / 2f;
            obstacleCam.GetComponent<Camera>().enabled = false;

            obstacleCam.gameObject.transform.position =
                new Vector3(result.center.x, result.center.y, -15f);
            obstacleCam.GetComponent<ShadowLightEffect>().SetupLightSprite();
            obstacleCam.transform.SetParent(controllerTransform, true);
        }

        /// <summary>
        /// Draws fog for a box returned by CombineShadowMap(List), adds edge decoration on the fog
        /// object, and stores that object on every room in the list. An empty grid returns before
        /// anything is created; roomList must have at least one entry.
        /// </summary>
        public void DrawTileMapEdgeFog(boundaryData bd, List<LordeTo.Room> roomList)
        {
            if (bd.marks.Width <= 0 || bd.marks.Height <= 0)
                return;
            Transform controllerTransform = roomList[0].gameObject.transform;

            GameObject fogOfWarObj = DrawEdgeFogOfWar(bd, controllerTransform);
            DrawEdgeDecoration.GetInstance().DrawDecoration(bd.marks, fogOfWarObj);
            var enumerator = roomList.GetEnumerator();
            while (enumerator.MoveNext())
            {
                enumerator.Current.fogOfWarGameObj = fogOfWarObj;
            }
        }

        /// <summary>
        /// Removes Shadow from isolated shadow cells: an interior cell loses it when at least three
        /// of the four cells cleanRange tiles away (up, down, left, right) are in range and
        /// unshadowed. Border rows and columns are never examined, and probes outside the grid add
        /// nothing to the sum. With cleanRange 1, a shadow cell whose upper, left and right
        /// neighbours are open floor scores 3 and is cleared.
        /// </summary>
        void cleanFog(ref boundaryData bd, int iteratorTimes, int cleanRange)
        {
            // Positions are collected first and cleared afterwards, so every decision within one
            // call reads the grid as it was on entry.
            List<Vector2Int> needCleanPos = new List<Vector2Int>();
            for (int i = 1; i < bd.marks.Height - 1; i++)
            {
                for (int j = 1; j < bd.marks.Width - 1; j++)
                {
                    if (outTileMapRange(new Vector2Int(j, i), ref bd))
                        continue;
                    else
                    {
                        if ((bd.marks.Marks[i * bd.marks.Width + j] & LordeTo.Tile.Shadow) > 0)
                        {
                            int sum = 0;
                            if (!outTileMapRange(new Vector2Int(j, i - cleanRange), ref bd) &&
                                (bd.marks.Marks[(i - cleanRange) * bd.marks.Width + j] & LordeTo.Tile.Shadow) <= 0)
                                sum++;
                            if (!outTileMapRange(new Vector2Int(j, i + cleanRange), ref bd) &&
                                (bd.marks.Marks[(i + cleanRange) * bd.marks.Width + j] & LordeTo.Tile.Shadow) <= 0)
                                sum++;
                            if (!outTileMapRange(new Vector2Int(j - cleanRange, i), ref bd) &&
                                (bd.marks.Marks[i * bd.marks.Width + j - cleanRange] & LordeTo.Tile.Shadow) <= 0)
                                sum++;
                            if (!outTileMapRange(new Vector2Int(j + cleanRange, i), ref bd) &&
                                (bd.marks.Marks[i * bd.marks.Width + j + cleanRange] & LordeTo.Tile.Shadow) <= 0)
                                sum++;

                            if (sum >= 3)
                                needCleanPos.Add(new Vector2Int(j, i));
                        }
                    }
                }
            }

            for (int i = 0; i < needCleanPos.Count; i++)
            {
                // XOR clears the bit because only cells with Shadow set were collected.
                bd.marks.Marks[needCleanPos[i].y * bd.marks.Width + needCleanPos[i].x] ^= LordeTo.Tile.Shadow;
            }
        }

        /// <summary>
        /// 为combine生成的阴影图生成边界fog阴影
        /// </summary>
        GameObject DrawEdgeFogOfWar(boundaryData bd, Transform parentTransform)
        {
            // Three rounds at ranges 1, 2 and 3 strip ragged shadow cells before drawing; each
            // call sees the cells cleared by earlier calls, so small islands can erode over
            // several passes.
            for (int i = 0; i < 3; i++)
            {
                cleanFog(ref bd, 1, 1);
                cleanFog(ref bd, 1, 2);
                cleanFog(ref bd, 1, 3);
            }
            // A new Material is made for each fog object from the shader loaded from Resources.
            Sprite fowBaseSprite = Resources.Load<Sprite>("FogOfWar/FOWBaseTex");
            Material fowMat =
                new Material(Resources.Load<Shader>("FogOfWar/OutputMainTex"));
            GameObject fogBaseTex = new GameObject();
            fogBaseTex.name = "fogBaseTex";
            fogBaseTex.AddComponent<SpriteRenderer>();
            var sprite = fogBaseTex.GetComponent<SpriteRenderer>();
            sprite.sprite = fowBaseSprite;
            sprite.sortingLayerName = "TopMost";
            sprite.sortingOrder = 1;
            fogBaseTex.GetComponent<Renderer>().material = fowMat;
            fogBaseTex.AddComponent<LordeTo.DrawFogOfWarBasedTileMap>();
            // The object is parented first with its world position kept, then moved to the box
            // centre in world space at z -1.
            fogBaseTex.transform.SetParent(parentTransform, true);
            fogBaseTex.transform.position = new Vector3(bd.center.x, bd.center.y, -1f);
            var fogOfWar = fogBaseTex.GetComponent<LordeTo.DrawFogOfWarBasedTileMap>();
            // The fog component is given the grid after cleaning, and DrawEdgeFog is called on it
            // right away.
            fogOfWar.SetUp(bd.marks);
            fogOfWar.DrawEdgeFog(0, 0);
            fogBaseTex.AddComponent<edgeMoveController>();
            fogBaseTex.GetComponent<edgeMoveController>().
                initData(fogBaseTex.transform.position, bd.marks.WorldSize, 5f);
            return fogBaseTex;
        }

        /// <summary>
        /// 获取房间Transform的 WorldSize相关包围盒相关数据
        /// </summary>
        public void CreateWorldSizeBoundaryData(LordeTo.Room room, ref boundaryData bd)
        {
            // A null room is logged and bd is left untouched, so a caller that reuses room1 still
            // holds the previous room's data.
            if (room == null)
            {
                Debug.LogError("Room is null in CreateWorldSizeBoundaryData");
                return;
            }
            bd.center.x = room.transform.position.x;
            bd.center.y = room.transform.position.y;
            bd.width = room.UnitMarks.WorldSize.x;
            bd.height = room.UnitMarks.WorldSize.y;
            // Corners follow from centre and size with y up: centre (2, 1) and size (3.2, 1.6)
            // give origin and leftUp (0.4, 1.8), leftBottom (0.4, 0.2), rightUp (3.6, 1.8) and
            // rightBottom (3.6, 0.2).
            bd.origin = new Vector2(bd.center.x - bd.width * 0.5f, bd.center.y + bd.height * 0.5f);
            bd.leftUp = bd.origin;
            bd.leftBottom = new Vector2(bd.center.x - bd.width * 0.5f, bd.center.y - bd.height * 0.5f);
            bd.rightUp = new Vector2(bd.center.x + bd.width * 0.5f, bd.center.y + bd.height * 0.5f);
            bd.rightBottom = new Vector2(bd.center.x + bd.width * 0.5f, bd.center.y - bd.height * 0.5f);
            // The room's own grid is used as is; only merged boxes get a newly built grid, in
            // fillShadowMarks.
            bd.marks = room.UnitMarks;
            bd.name = room.name;
        }

        /// <summary>
        /// 合并两个房间的阴影图
        /// </summary>
        boundaryData CombineTwoRoom(boundaryData room1, boundaryData room2)
        {
            // Each room's offset is the number of whole tiles its top-left corner sits right of
            // and below the merged top-left corner, so a merged origin (0, 2) and a room origin
            // (0.32, 1.68) give offset (2, 2).
            boundaryData result = new boundaryData();
            result.name = room1.name + "_" + room2.name;

            //获取包围合并的情况
            GetCombineBoundaryData(room1, room2, ref result);
            //获取房间相对于包围的偏移
            Vector2Int room1Offset = new Vector2Int(
                Mathf.FloorToInt(Mathf.Abs(room1.origin.x - result.origin.x) / 0.16f),
                Mathf.FloorToInt(Mathf.Abs(room1.origin.y - result.origin.y) / 0.16f));
            Vector2Int room2Offset = new Vector2Int(
                Mathf.FloorToInt(Mathf.Abs(room2.origin.x - result.origin.x) / 0.16f),
                Mathf.FloorToInt(Mathf.Abs(room2.origin.y - result.origin.y) / 0.16f));

            fillShadowMarks(room1Offset, room2Offset, room1, room2, ref result);

            return result;
        }

        /// <summary>
        /// Sizes the merged grid from the merged box at 0.16 units per tile and fills each cell
        /// from GetTileValue. tiles is indexed x first, then wrapped in a new RoomMark that
        /// replaces result.marks.
        /// </summary>
        void fillShadowMarks(Vector2Int room1Offset, Vector2Int room2Offset, boundaryData room1, boundaryData room2,
            ref boundaryData result)
        {
            int width = Mathf.FloorToInt(result.width / 0.16f);
            int height = Mathf.FloorToInt(result.height / 0.16f);
            LordeTo.Tile[,] tiles = new LordeTo.Tile[width, height];
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    tiles[j, i] = GetTileValue(new Vector2Int(j, i), room1Offset, room2Offset, room1, room2);
                }
            }

            result.marks = new LordeTo.RoomMark(tiles);
        }

        /// <summary>
        /// 获取整个阴影图在索引index处的数值
        /// </summary>
        LordeTo.Tile GetTileValue(Vector2Int index, Vector2Int room1Offset, Vector2Int room2Offset, boundaryData room1,
            boundaryData room2)
        {
            // Cells covered by neither room default to Shadow, so gaps between rooms are fogged.
            // Where both rooms cover a cell, open floor in either one (no Shadow bit) wins and the
            // cell becomes None. If both are shadowed, the cell stays Shadow, gains Exit when
            // either had it, and drops any other flags. A cell covered by only one room copies
            // that room's tile unchanged.
            var res = LordeTo.Tile.Shadow;
            var r1Tile = LordeTo.Tile.None;
            var r2Tile = LordeTo.Tile.None;
            // Subtracting the offset gives each room's local index; cells left of or above a room
            // come out negative and fail inRange.
            Vector2Int room1Index = index - room1Offset;
            Vector2Int room2Index = index - room2Offset;
            bool r1InRange = inRange(room1, room1Index);
            bool r2InRange = inRange(room2, room2Index);
            if (r1InRange || r2InRange)
            {
                if (r1InRange)
                    r1Tile = room1.marks.Marks[room1Index.y * room1.marks.Width + room1Index.x];
                if (r2InRange)
                    r2Tile = room2.marks.Marks[room2Index.y * room2.marks.Width + room2Index.x];
                if (r1InRange && r2InRange)
                {
                    if ((r1Tile & LordeTo.Tile.Shadow) <= 0 || (r2Tile & LordeTo.Tile.Shadow) <= 0)
                    {
                        res = LordeTo.Tile.None;
                    }
                    else if ((r1Tile & LordeTo.Tile.Exit) > 0 || (r2Tile & LordeTo.Tile.Exit) > 0)
                    {
                        res |= LordeTo.Tile.Exit;
                    }
                }
                else if (r1InRange && !r2InRange)
                {
                    res = r1Tile;
                }
                else if (!r1InRange && r2InRange)
                {
                    res = r2Tile;
                }
            }

            return res;
        }

        /// <summary>
        /// 查看索引是否在tilemap中
        /// </summary>
        bool inRange(boundaryData room, Vector2Int index)
        {
            // Bounds come from the box's world size, not from marks.Width; a 3.2 by 1.6 box allows
            // x from 0 to 19 and y from 0 to 9.
            int width = Mathf.FloorToInt(room.width / 0.16f);
            int height = Mathf.FloorToInt(room.height / 0.16f);
            return index.x < width && index.x >= 0 && index.y < height && index.y >= 0;
        }

        /// <summary>
        /// 获取两个房间正常需要最小包围盒么
        /// </summary>
        void GetCombineBoundaryData(boundaryData room1, boundaryData room2, ref boundaryData result)
        {
            // If one box strictly contains the other, the larger box is copied; otherwise the
            // union is taken from the extreme corners. Only box fields are written, so name and
            // marks in result keep whatever they held.
            if (isContained(room1, room2))
            {
                result.width = room1.width;
                result.height = room1.height;
                result.center = room1.center;
                result.origin = room1.origin;
                result.leftUp = room1.leftUp;
                result.leftBottom = room1.leftBottom;
                result.rightUp = room1.rightUp;
                result.rightBottom = room1.rightBottom;
                result.origin = room1.origin;
            }
            else if (isContained(room2, room1))
            {
                result.width = room2.width;
                result.height = room2.height;
                result.center = room2.center;
                result.origin = room2.origin;
                result.leftUp = room2.leftUp;
                result.leftBottom = room2.leftBottom;
                result.rightUp = room2.rightUp;
                result.rightBottom = room2.rightBottom;
                result.origin = room2.origin;
            }
            else
            {
                // Union example: boxes from (0, 2) to (3, 0) and from (2, 1) to (5, -1) give left
                // 0, up 2, right 5, bottom -1, hence width 5, height 3 and centre (2.5, 0.5).
                float left = Mathf.Min(room1.leftUp.x, room2.leftUp.x);
                float up = Mathf.Max(room1.leftUp.y, room2.leftUp.y);
                float right = Mathf.Max(room1.rightBottom.x, room2.rightBottom.x);
                float bottom = Mathf.Min(room1.rightBottom.y, room2.rightBottom.y);
                result.width = right - left;
                result.height = up - bottom;
                result.center = new Vector2((left + right) * 0.5f, (up + bottom) * 0.5f);
                result.leftUp = new Vector2(left, up);
                result.leftBottom = new Vector2(left, bottom);
                result.rightUp = new Vector2(right, up);
                result.rightBottom = new Vector2(right, bottom);
                result.origin = result.leftUp;
            }
        }

        boundaryData GetCombineBoundaryData(boundaryData room1, boundaryData room2)
        {
            // Same rule as the ref overload, but it starts from a fresh struct, so name and marks
            // come back at their defaults and callers that fold with it keep only the box.
            boundaryData result = new boundaryData();
            if (isContained(room1, room2))
            {
                result.width = room1.width;
                result.height = room1.height;
                result.center = room1.center;
                result.origin = room1.origin;
                result.leftUp = room1.leftUp;
                result.leftBottom = room1.leftBottom;
                result.rightUp = room1.rightUp;
                result.rightBottom = room1.rightBottom;
                result.origin = room1.origin;
            }
            else if (isContained(room2, room1))
            {
                result.width = room2.width;
                result.height = room2.height;
                result.center = room2.center;
                result.origin = room2.origin;
                result.leftUp = room2.leftUp;
                result.leftBottom = room2.leftBottom;
                result.rightUp = room2.rightUp;
                result.rightBottom = room2.rightBottom;
                result.origin = room2.origin;
            }
            else
            {
                float left = Mathf.Min(room1.leftUp.x, room2.leftUp.x);
                float up = Mathf.Max(room1.leftUp.y, room2.leftUp.y);
                float right = Mathf.Max(room1.rightBottom.x, room2.rightBottom.x);
                float bottom = Mathf.Min(room1.rightBottom.y, room2.rightBottom.y);
                result.width = right - left;
                result.height = up - bottom;
                result.center = new Vector2((left + right) * 0.5f, (up + bottom) * 0.5f);
                result.leftUp = new Vector2(left, up);
                result.leftBottom = new Vector2(left, bottom);
                result.rightUp = new Vector2(right, up);
                result.rightBottom = new Vector2(right, bottom);
                result.origin = result.leftUp;
            }

            return result;
        }

        /// <summary>
        /// 判断room1是否包含room2
        /// </summary>
        bool isContained(boundaryData room1, boundaryData room2)
        {
            // Comparisons are strict, so boxes sharing an edge do not count as contained; they
            // fall through to the union branch, which yields the same outer box.
            return room1.leftUp.y > room2.leftUp.y
                   && room1.leftUp.x < room2.leftUp.x
                   && room1.leftBottom.y < room2.leftBottom.y
                   && room1.leftBottom.x < room2.leftBottom.x
                   && room1.rightUp.y > room2.rightUp.y
                   && room1.rightUp.x > room2.rightUp.x
                   && room1.rightBottom.y < room2.rightBottom.y
                   && room1.rightBottom.x > room2.rightBottom.x;
        }

        /// <summary>
        /// Debug helper that logs a room's name and world size.
        /// </summary>
        void showRoomInfo(LordeTo.Room room)
        {
            Debug.Log("room: " + room.name + " width: " + room.UnitMarks.WorldSize.x + "height: " +
                      room.UnitMarks.WorldSize.y);
        }

        void showBoundaryInfo(boundaryData room)
        {
            // Debug helper that logs a box's world width and height.
            Debug.Log("room: " + "width: " + room.width + "height: " + room.height);
        }

        #endregion
    }
}
