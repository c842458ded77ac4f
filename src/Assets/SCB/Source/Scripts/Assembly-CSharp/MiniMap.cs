/*
 * Builds and renders a dungeon mini-map. Rooms registered through AddRoom become inactive RoomGUI
 * objects holding AreaGUI quads. UpdateMap lays them out by traversing the dungeon graph from its
 * first vertex, with this class as the visitor: each neighbouring room is placed beside the door
 * it connects through and gets a corridor line. UpdateMap then fits an orthographic camera and its
 * render textures to the combined bounds and builds a left/right/up/down neighbour table.
 * Rendering happens on demand: a set shouldRender makes LateUpdate call camera.Render, and
 * OnPreRender fills a command buffer that draws rooms, edges, corridors and marks into the texture
 * shown by both RawImages. LateUpdate also drives the large map's fade, panning, selection arrow,
 * direction navigation and teleport coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Delaunay;
using LordeTo;
using SCBInput;
using SeldaVan;
using SCBUtility;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using WarFog;
using Graphics = UnityEngine.Graphics;
using Mesh = UnityEngine.Mesh;
using Object = UnityEngine.Object;

[RequireComponent(typeof(Camera))]
public class MiniMap : MonoBehaviour, ProceduralDungeon.IVisitor<ProceduralDungeon.Room, ProceduralDungeon.Door>
{
	#region Inner classes

	private enum RenderStage
	{
		Begin,
		Path,
		End,
	}

	private class Neighbor
	{
		public ProceduralDungeon.Room Room;
		public float SqrDistance;
	}

	#endregion

	#region Constants

	private const int MaxRenderTexSize = 2048;
	private const int RoomTexHeight = 64;

	#endregion

	#region Static fields

	public static MiniMap active { get; set; }

	public static bool EagleEye { get; set; } = true;

	public static bool MooreNeighborhood { get; set; } = false;

	public static bool SplinePath { get; set; } = true;

	#endregion

	#region Static methods

	/// <summary>
	/// Marks go to the area's AreaGUI in the static active instance; the sort keeps them ordered by
	/// descending world y, so lower marks come later in the list.
	/// </summary>
	public static void AddMark(IMapMark mark, Area area)
	{
		if (!active || !area)
			return;

		AreaGUI ui;
		if (active.areaTextureMap.TryGetValue(area, out ui))
		{
			ui.Marks.Add(mark);
			ui.Marks.Sort((a, b) =>
			{
				var ca = a as Component;
				var pos = (b as Component).transform.position;
				return pos.y.CompareTo(ca.transform.position.y);
			});
		}

		active.shouldRender = true;
		// Clearing refreshCorridors means the redraw triggered here skips the corridor readback,
		// including one UpdateMap requested before LateUpdate got to render it.
		active.refreshCorridors = false;
	}

	public static void RemoveMark(IMapMark mark, Area area)
	{
		if (!active || !area)
			return;

		AreaGUI ui;
		if (active.areaTextureMap.TryGetValue(area, out ui))
			ui.Marks.Remove(mark);

		active.shouldRender = true;
		active.refreshCorridors = false;
	}

	#endregion

	#region Fields

	private Rect playerRect;

	private Bounds totalBounds;

	private bool shouldRender;
	private bool refreshCorridors;

	private Mesh quad;
	private new Camera camera;

	private Material material;
	private Material markMat;
	[SerializeField]
	private Material lineMat;
	private CommandBuffer mapCmdBuf;
	private RenderTexture mapTexture;
	private const int MaxTextureCount = 2;
	private RenderTexture[] renderTextures;
	private int renderIndex = -1;
	private Vector2 previewOffset;

	[SerializeField]
	private float sampleDistance = 2;

	[SerializeField]
	private Shader edgeDetection;
	private MapPalette palette;
	private Material edgeMaterial;
	private Material dilationMaterial;
	private Dictionary<Vector2Int, int> mapDictionary = new Dictionary<Vector2Int, int>();
	private readonly Stack<ProceduralDungeon.Room> drawOrders = new Stack<ProceduralDungeon.Room>(16);
	private List<Tuple<ProceduralDungeon.Room, CorridorGUI>> corridors = new List<Tuple<ProceduralDungeon.Room, CorridorGUI>>();
	private Dictionary<ProceduralDungeon.Room, RoomGUI> roomMap = new Dictionary<ProceduralDungeon.Room, RoomGUI>();
	private Dictionary<Area, AreaGUI> areaTextureMap = new Dictionary<Area, AreaGUI>();

	private Transform root;
	private CanvasGroup canvasGroup;

	[SerializeField]
	private RawImage largeUI;
	[SerializeField]
	private RawImage smallUI;
	[SerializeField]
	private Image playerUI;
	[SerializeField]
	private RectTransform arrow;
	[SerializeField]
	private Button confirmTeleport;

	private RenderStage renderStage;

	private CancellationTokenSource cancelSource;
	private bool forceLargeUI;
	private float nextNavigateTime;
	private Dictionary<ProceduralDungeon.Room, Dictionary<Vector2, Neighbor>> navigation;
	private int? arrowIndex;
	private Text debugArrow;

	#endregion

	#region Properties

	public float Alpha { get; private set; }

	#endregion

	#region Private methods

	/// <summary>
	/// A second call for the same area returns the existing AreaGUI unchanged, ignoring the new
	/// bounds, texture and color.
	/// </summary>
	private AreaGUI AddArea(Area area, Bounds bounds, Texture texture, Color color)
	{
		if (HasArea(area))
			return areaTextureMap[area];

		var ui = new AreaGUI
		{
			Image = texture,
			Block = new MaterialPropertyBlock(),
			Doors = area.OpenDoors,
			AreaBounds = bounds,
			AreaTransform = area.transform,
		};
		ui.Block.SetColor("_Color", color);
		ui.Block.SetTexture("_MainTex", texture);
		areaTextureMap.Add(area, ui);

		ui.CreateDebugObject(root, quad, material);
		return ui;
	}

	/// <summary>
	/// Only the first call per room has any effect. The room object stays inactive and sits at the
	/// first area's position, and every area is parented under it at its offset in the first area's
	/// local space. In the editor each room takes the next palette color so rooms can be told
	/// apart; in builds all rooms use the normal color. With an empty list the room is still
	/// registered, but no doors are added.
	/// </summary>
	public void AddRoom(ProceduralDungeon.Room room, IList<Tuple<Area, Bounds, Texture>> list)
	{
		Transform first = null;
		if (roomMap.ContainsKey(room))
			return;

		if (!root)
			root = new GameObject("MINI-MAP").transform;

		var obj = new GameObject(room.Name);
		obj.SetActive(false);
		obj.transform.SetParent(root);
		var ui = obj.AddComponent<RoomGUI>();
		Color color = Application.isEditor ? palette.GetNext() : palette.Normal;
		for (int i = 0; i < list.Count; ++i)
		{
			var pair = list[i];
			var area = AddArea(pair.Item1, pair.Item2, pair.Item3, color);
			if (i == 0)
			{
				first = area.AreaTransform;
				obj.transform.position = first.position;
			}

			area.MapTransform.SetParent(obj.transform);
			area.MapTransform.localPosition = first.InverseTransformPoint(area.AreaTransform.position);
			ui.Areas.Add(area);
		}
		ui.InitCollider();

		roomMap.Add(room, ui);
		if (first)
			AddDoors(room, ui, first);
	}

	/// <summary>
	/// Creates one child marker per graph edge whose door has an exit transform in DoorExitMap,
	/// placed in the same first-area local space as the areas. VisitEdge later uses these markers
	/// to position rooms and anchor corridors.
	/// </summary>
	private void AddDoors(ProceduralDungeon.Room room, RoomGUI ui, Transform first)
	{
		var graph = ProceduralDungeon.LayoutMgr.Graph;
		IList<Tuple<ProceduralDungeon.Door, ProceduralDungeon.Door>> list = null;
		graph?.GetEdgesOfVertex(room, out list);

		if (list == null)
			return;

		foreach (var pair in list)
		{
			Transform target;
			if (ProceduralDungeon.LayoutMgr.DoorExitMap.TryGetValue(pair.Item1, out target))
			{
				string str = string.Empty;
				try
				{
					// A failing format, such as a door with no far room, leaves the marker with an
					// empty name instead of aborting the loop.
					str = string.Format("{0} - {1}", pair.Item1.Direction, pair.Item2.Room.Name);
				}
				catch (Exception) { }
				var obj = new GameObject(str);
				obj.transform.SetParent(ui.transform);
				obj.transform.localPosition = first.InverseTransformPoint(target.position);
				ui.DoorMap.Add(pair.Item1, obj.transform);
			}
		}
	}

	public bool HasArea(Area area) => areaTextureMap.ContainsKey(area);

	public void Clear()
	{
		DestroyAreas();
		DestroyCorridors();
		roomMap.Clear();
		navigation?.Clear();
	}

	public void Destroy()
	{
		// Unity's overloaded bool check skips the destroy when this component is already
		// destroyed, but active is cleared either way.
		if (this)
			Destroy(gameObject);
		active = null;
	}

	/// <summary>
	/// Two-stage variant: Begin draws rooms and requests a readback whose callback,
	/// ReadRoomTexture, switches to Path and renders again to add corridors and marks.
	/// </summary>
	private void OnPreRender_Backup()
	{
		mapCmdBuf.Clear();
		switch (renderStage)
		{
			case RenderStage.Begin:
				ToggleRenderTexture();
				var tempTex = RenderTexture.GetTemporary(mapTexture.descriptor);
				tempTex.filterMode = FilterMode.Point;
				mapCmdBuf.SetRenderTarget(tempTex);
				mapCmdBuf.ClearRenderTarget(false, true, Color.clear);
				DrawRooms(mapCmdBuf);
				mapCmdBuf.Blit(tempTex, mapTexture, edgeMaterial);
				var tempTex2 = RenderTexture.GetTemporary(Mathf.RoundToInt(camera.aspect * RoomTexHeight), RoomTexHeight);
				mapCmdBuf.Blit(tempTex, tempTex2);
				mapCmdBuf.RequestAsyncReadback(tempTex2, ReadRoomTexture);
				RenderTexture.ReleaseTemporary(tempTex2);
				RenderTexture.ReleaseTemporary(tempTex);
				break;
			case RenderStage.Path:
				mapCmdBuf.SetRenderTarget(mapTexture);
				DrawCorridors(mapCmdBuf, refreshCorridors);
				DrawMarks(mapCmdBuf);
				SetTextureOnUI();
				renderStage = RenderStage.End;
				break;
		}
	}

	/// <summary>
	/// Runs before each explicit camera.Render, since the camera is disabled in Awake. Rooms are
	/// drawn into a point-filtered temporary cleared to transparent, then blitted through the edge
	/// material into mapTexture. A copy is downscaled to round(aspect × 64) by 64 pixels, so aspect
	/// 1.5 gives 96×64, and is read back for corridor fitting only when refreshCorridors is set.
	/// </summary>
	private void OnPreRender()
	{
		mapCmdBuf.Clear();
		ToggleRenderTexture();
		var tempTex = RenderTexture.GetTemporary(mapTexture.descriptor);
		tempTex.filterMode = FilterMode.Point;
		mapCmdBuf.SetRenderTarget(tempTex);
		mapCmdBuf.ClearRenderTarget(false, true, Color.clear);
		DrawRooms(mapCmdBuf);
		mapCmdBuf.Blit(tempTex, mapTexture, edgeMaterial);
		var tempTex2 = RenderTexture.GetTemporary(Mathf.RoundToInt(camera.aspect * RoomTexHeight), RoomTexHeight);
		mapCmdBuf.Blit(tempTex, tempTex2);
		if (refreshCorridors)
		{
			mapCmdBuf.RequestAsyncReadback(tempTex2, UpdateCorridors);
		}
		RenderTexture.ReleaseTemporary(tempTex2);
		RenderTexture.ReleaseTemporary(tempTex);

		// Corridors and then marks are drawn straight onto the edge-filtered result, so marks end
		// up on top.
		mapCmdBuf.SetRenderTarget(mapTexture);
		DrawCorridors(mapCmdBuf);
		DrawMarks(mapCmdBuf);
		SetTextureOnUI();
	}

	private void DrawRooms(CommandBuffer buf)
	{
		// Copying a Stack reverses it, so popping the copy yields rooms in the order they were
		// pushed: the head room first and later-visited rooms drawn over it.
		var stack = new Stack<ProceduralDungeon.Room>(drawOrders);
		while (stack.Count > 0)
		{
			var room = stack.Pop();
			if (roomMap.TryGetValue(room, out var ui))
			{
				foreach (var area in ui.Areas)
					area.Render(buf, material);
			}
		}
	}

	private void DrawMarks(CommandBuffer buf)
	{
		var stack = new Stack<ProceduralDungeon.Room>(drawOrders);
		while (stack.Count > 0)
		{
			var room = stack.Pop();
			if (roomMap.TryGetValue(room, out var ui))
			{
				foreach (var area in ui.Areas)
				{
					area.RenderMarks(buf, markMat, InputMgr.shared.MiniZoom);
				}
			}
		}
	}

	/// <summary>
	/// Corridors are grouped by the room that owns them and follow that room's draw order; a
	/// corridor whose room is not in drawOrders is never drawn.
	/// </summary>
	private void DrawCorridors(CommandBuffer buf, bool refresh)
	{
		var stack = new Stack<ProceduralDungeon.Room>(drawOrders);
		while (stack.Count > 0)
		{
			var room = stack.Pop();
			var targetCorridors = corridors.Where(m => m.Item1 == room).Select(m => m.Item2);
			foreach (var corridor in targetCorridors)
			{
				// 카메라 크기, 해상도가 바뀌면 위치를 다시 계산해야한다.
				if (refresh)
					corridor.UpdatePositions(mapDictionary, camera, RoomTexHeight);
				corridor.Render(buf, lineMat, camera);
			}
		}
	}

	private void DrawCorridors(CommandBuffer buf)
	{
		var stack = new Stack<ProceduralDungeon.Room>(drawOrders);
		while (stack.Count > 0)
		{
			var room = stack.Pop();
			var targetCorridors = corridors.Where(m => m.Item1 == room).Select(m => m.Item2);
			foreach (var corridor in targetCorridors)
				corridor.Render(buf, lineMat, camera);
		}
	}

	/// <summary>
	/// Builds mapDictionary as a coverage grid over the readback, keyed by (column, row): 1 where
	/// the highest byte of a pixel is nonzero, 0 elsewhere. It then re-renders in the Path stage.
	/// </summary>
	private void ReadRoomTexture(AsyncGPUReadbackRequest request)
	{
		if (!request.done || request.hasError)
			return;

		var data = request.GetData<int>();
		mapDictionary.Clear();
		for (int h = 0; h < request.height; ++h)
		{
			for (int w = 0; w < request.width; ++w)
			{
				int d = (data[h * request.width + w] >> 24) & 0xFF;
				int isIn = (d == 0) ? 0 : 1;
				mapDictionary.Add(new Vector2Int(w, h), isIn);
			}
		}

		renderStage = RenderStage.Path;
		camera.Render();
	}

	private void DestroyAreas()
	{
		foreach (var ui in areaTextureMap.Values)
			ui.Destroy();
		areaTextureMap.Clear();
	}

	private void DestroyCorridors()
	{
		foreach (var pair in corridors)
			pair.Item2.Destroy();
		corridors.Clear();
	}
	#endregion

	#region Public methods

	/// <summary>
	/// Does nothing until at least one area exists and the graph is present. Order matters: layout
	/// first, then the shift that lines the active room (or head room) up with its dungeon
	/// position, then bounds and camera fitting on the shifted rooms, then neighbour links from the
	/// final positions.
	/// </summary>
	public void UpdateMap()
	{
		if (areaTextureMap.Count == 0)
			return;

		var headRoom = ProceduralDungeon.LayoutMgr.Graph?.Vertices[0];
		if (headRoom == null) return;
		PlaceAreas(headRoom);
		shouldRender = true;
		refreshCorridors = true;

		var actiRoom = ProceduralDungeon.LayoutMgr.ActiveRoom;
		ResetPosition(actiRoom ?? headRoom);
		UpdateTotalBounds(headRoom);
		Triangulate();

		if (actiRoom == null)
			return;

		int idx = FindRoomIndex();
		RefreshColor(idx);
		var pos = actiRoom.Position;
		ResizeUI(largeUI.rectTransform, pos);
		ResizeUI(smallUI.rectTransform, pos);
	}

	/// <summary>
	/// Every room GUI moves by the same offset, the one that puts this room's GUI at the room's
	/// Position, so relative layout is kept. An unregistered room gives a zero offset; an unloaded
	/// scene skips the move.
	/// </summary>
	private void ResetPosition(ProceduralDungeon.Room room)
	{
		if (!room.SceneLoaded)
			return;

		Vector2 offset = Vector2.zero;
		if (roomMap.TryGetValue(room, out RoomGUI roomGUI))
		{
			offset = room.Position - (Vector2)roomGUI.transform.position;
		}
		foreach (var ui in roomMap.Values)
		{
			ui.Move(offset, 1.28f);
		}
	}

	/// <summary>
	/// Starts from the first room's bounds, or keeps the previous totalBounds if that room is
	/// unregistered, then grows to cover every drawn room. Expand(1) adds half a unit on each side.
	/// The camera is centred with orthographicSize equal to half the height and aspect equal to
	/// width over height, so the view covers exactly the bounds. For example, 20×10 gives size 5
	/// and aspect 2.
	/// </summary>
	private void UpdateTotalBounds(ProceduralDungeon.Room firstRoom)
	{
		if (roomMap.TryGetValue(firstRoom, out RoomGUI roomGUI))
		{
			totalBounds = roomGUI.Bounds;
		}

		foreach (var room in drawOrders)
		{
			if (room == firstRoom) continue;
			if (!roomMap.TryGetValue(room, out roomGUI))
				continue;
			totalBounds.Encapsulate(roomGUI.Bounds);
		}
		totalBounds.Expand(1);

		var center = totalBounds.center;
		center.z = -1;
		transform.position = center;
		var ext = totalBounds.extents;
		camera.orthographicSize = ext.y;
		camera.aspect = ext.x / ext.y;

		for (int i = 0; i < MaxTextureCount; ++i)
			ResetRenderTexture(renderTextures[i]);

		edgeMaterial.SetFloat("_SampleDistance", sampleDistance);
		edgeMaterial.SetVector("_Size", totalBounds.size * 16f);
	}

	/// <summary>
	/// Release comes first because a created RenderTexture cannot change size. The size is 64
	/// pixels per unit, with the longer side capped at 2048 and the aspect kept. For example, 40×10
	/// units gives 2560×640, which becomes 2048×512.
	/// </summary>
	private void ResetRenderTexture(RenderTexture texture)
	{
		if (texture.IsCreated())
		{
			texture.Release();
		}
		var size = totalBounds.size;
		int width = Mathf.RoundToInt(size.x * RoomTexHeight);
		int height = Mathf.RoundToInt(size.y * RoomTexHeight);
		if (Mathf.Max(width, height) > MaxRenderTexSize)
		{
			float aspect = size.x / size.y;
			if (width > height)
			{
				width = MaxRenderTexSize;
				height = Mathf.RoundToInt(width / aspect);
			}
			else
			{
				height = MaxRenderTexSize;
				width = Mathf.RoundToInt(height * aspect);
			}
		}
		texture.width = width;
		texture.height = height;
		texture.Create();
	}
	#endregion

	#region Render Texture

	/// <summary>
	/// mapTexture is always the first texture, though both are resized and released.
	/// </summary>
	private void ToggleRenderTexture()
	{
		renderIndex = 0;
		mapTexture = renderTextures[renderIndex];
	}

	private void SetTextureOnUI()
	{
		largeUI.texture = mapTexture;
		smallUI.texture = mapTexture;
	}

	#endregion

	#region PlaceAreas
	/// <summary>
	/// The pivot is the point's normalized position inside totalBounds, so scaling and placement
	/// happen around the active room. For example, min (0,0), size (20,10) and point (5,5) give
	/// pivot (0.25,0.5). Size is the bounds size in world units.
	/// </summary>
	private void ResizeUI(RectTransform rect, Vector2 pivot)
	{
		float x = (pivot.x - totalBounds.min.x) / totalBounds.size.x;
		float y = (pivot.y - totalBounds.min.y) / totalBounds.size.y;
		rect.pivot = new Vector2(x, y);
		rect.sizeDelta = totalBounds.size;
	}

	/// <summary>
	/// The traversal in RecreateCorridors pushes every visited room and positions it next to its
	/// parent. Separation then pins one room and pushes overlapping rooms apart. On failure it
	/// unpins that room, rotates it to the end and retries with the next, up to once per
	/// non-isolated vertex. The winning room stays Fixed, so the next layout's VisitEdge will not
	/// move it.
	/// </summary>
	private void PlaceAreas(ProceduralDungeon.Room firstRoom)
	{
		drawOrders.Clear();
		drawOrders.Push(firstRoom);
		RecreateCorridors(firstRoom);

		var values = roomMap.Values.ToList();
		var graph = ProceduralDungeon.LayoutMgr.Graph;
		var separator = new ProceduralDungeon.GraphSeparator(graph, roomMap);
		int tryCount = 0;
		var visibleCount = graph.Vertices.Count(m => !m.Isolated);
		do
		{
			if (values.Count > 0)
				values[0].Fixed = true;

			var finish = separator.Separate(values.ToList<ProceduralDungeon.ISeparatible>());
			if (!finish)
			{
				var temp = values[0];
				temp.Fixed = false;
				values.RemoveAt(0);
				values.Add(temp);
			}

			if (finish)
				break;
		} while (++tryCount < visibleCount);
	}

	/// <summary>
	/// Required by the visitor interface; rooms are placed from their edges.
	/// </summary>
	public void VisitVertex(ProceduralDungeon.Room vertex)
	{

	}

	/// <summary>
	/// Edges into rooms whose scene is not loaded are skipped. Both rooms and both door markers
	/// must be registered before anything is placed.
	/// </summary>
	public void VisitEdge(ProceduralDungeon.Door d0, ProceduralDungeon.Door d1)
	{
		if (!d1.Room.SceneLoaded)
			return;

		if (!d0.Exit)
			d0.Exit = d0.Room.FindExit(d0);
		if (!d1.Exit)
			d1.Exit = d1.Room.FindExit(d1);

		if (!roomMap.TryGetValue(d0.Room, out RoomGUI gui0) || !roomMap.TryGetValue(d1.Room, out RoomGUI gui1))
			return;
		if (!gui0.DoorMap.TryGetValue(d0, out Transform t0) || !gui1.DoorMap.TryGetValue(d1, out Transform t1))
			return;

		Vector3 dir = ProceduralDungeon.Door.ToVector(d0.Direction);
		if (!gui1.Fixed)
		{
			// This puts d1's door marker 5 units out from d0's door along d0's direction. For
			// example, t0 at (10,0) facing right and t1 local (-3,0) give a room at (18,0) with
			// its door at (15,0). It assumes the room transform is neither rotated nor scaled.
			Vector3 pos = t0.position + (dir * 5f) - t1.localPosition;
			gui1.transform.position = pos;
		}
		gui1.Visible = true;
		drawOrders.Push(d1.Room);
		AddCorridor(d0.Room, gui0.DoorMap[d0], ProceduralDungeon.Door.ToVector(d0.Direction), gui0.Color,
			gui1.DoorMap[d1], ProceduralDungeon.Door.ToVector(d1.Direction), gui1.Color);
	}

	private void AddCorridor(ProceduralDungeon.Room room, Transform d0, Vector2 dir0, Color c0, Transform d1, Vector2 dir1, Color c1)
	{
		var corridor = new CorridorGUI(root, lineMat, d0, dir0, d1, dir1);
		corridors.Add(new Tuple<ProceduralDungeon.Room, CorridorGUI>(room, corridor));
	}

	private void RecreateCorridors(ProceduralDungeon.Room firstRoom)
	{
		DestroyCorridors();
		ProceduralDungeon.LayoutMgr.Graph?.Traverse(this, false, true, firstRoom);
	}

	/// <summary>
	/// Readback callback. If the readback fails, refreshCorridors stays set so a later render
	/// requests it again. Each corridor is refitted separately and failures are logged, so one bad
	/// corridor does not stop the rest. shouldRender then redraws with the new positions.
	/// </summary>
	private void UpdateCorridors(AsyncGPUReadbackRequest req)
	{
		var dic = ReadAreaTexture(req);
		if (dic == null) return;

		foreach (var corridor in corridors.Select(m => m.Item2))
		{
			try
			{
				corridor.UpdatePositions(dic, camera, RoomTexHeight);
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}
		refreshCorridors = false;
		shouldRender = true;
	}

	/// <summary>
	/// Same decoding as ReadRoomTexture, but returned as a fresh dictionary instead of written into
	/// mapDictionary.
	/// </summary>
	private Dictionary<Vector2Int, int> ReadAreaTexture(AsyncGPUReadbackRequest request)
	{
		if (!request.done || request.hasError)
			return null;

		var dic = new Dictionary<Vector2Int, int>(request.width * request.height);
		var data = request.GetData<int>();
		for (int h = 0; h < request.height; ++h)
		{
			for (int w = 0; w < request.width; ++w)
			{
				int d = (data[h * request.width + w] >> 24) & 0xFF;
				int isIn = (d == 0) ? 0 : 1;
				dic.Add(new Vector2Int(w, h), isIn);
			}
		}
		return dic;
	}
	#endregion

	#region Unity methods

	/// <summary>
	/// A zero culling mask keeps scene objects out of the map, and a disabled camera renders only
	/// on explicit Render calls, so the command buffer is the only content drawn over a transparent
	/// clear. The render textures start at 8×8 until UpdateTotalBounds sizes them.
	/// </summary>
	private void Awake()
	{
		active = this;
		camera = GetComponent<Camera>();
		canvasGroup = GetComponentInParent<CanvasGroup>();
		// In the editor the last MapPalette component wins.
		palette = Application.isEditor ? GetComponents<MapPalette>().Last() : GetComponent<MapPalette>();

		// Camera-----------------------------------------------------
		camera.cullingMask = 0;
		camera.farClipPlane = 3;
		camera.nearClipPlane = -1;
		camera.backgroundColor = new Color();
		camera.clearFlags = CameraClearFlags.SolidColor;
		camera.enabled = false;
		camera.allowHDR = false;
		camera.orthographic = true;

		quad = GraphicsUtils.CreateQuad();
		markMat = new Material(Shader.Find("Unlit/Transparent-Color"));
		material = new Material(Shader.Find("Unlit/MiniMap"));
		edgeMaterial = new Material(edgeDetection);
		dilationMaterial = new Material(edgeDetection);
		dilationMaterial.SetFloat("_SampleDistance", 0.01f);
		dilationMaterial.SetVector("_Size", new Vector4(1, 1, 0, 0));

		mapCmdBuf = new CommandBuffer();
		mapCmdBuf.name = "Mini Map";
		camera.AddCommandBuffer(CameraEvent.BeforeImageEffects, mapCmdBuf);

		renderTextures = new RenderTexture[MaxTextureCount];
		for (int i = 0; i < MaxTextureCount; ++i)
			renderTextures[i] = new RenderTexture(8, 8, 0) { filterMode = FilterMode.Point };
		ToggleRenderTexture();

		SetTextureOnUI();

		// UI---------------------------------------------------------
		debugArrow = arrow.GetComponentInChildren<Text>();
		playerRect.size = new Vector2(200, 200);
	}

	private void OnDestroy()
	{
		for (int i = 0; i < MaxTextureCount; ++i)
		{
			if (renderTextures[i].IsCreated())
			{
				renderTextures[i].Release();
			}
		}
	}

	/// <summary>
	/// The map is re-rendered at most once per frame, however many changes set the flag.
	/// </summary>
	private void LateUpdate()
	{
		if (shouldRender)
		{
			shouldRender = false;
			renderStage = RenderStage.Begin;
			camera.Render();
		}

		if (!CameraFollower.active)
			return;

		var player = CameraFollower.active.transform;
		CenterUIAtPlayer(smallUI.rectTransform, player);

		// Because && binds tighter than ||, forceLargeUI alone shows the map. The parent toggles
		// immediately while Alpha eases toward the target, about a sixth of the remaining gap per
		// frame at 60 fps.
		bool enable = forceLargeUI || InputMgr.shared.MiniMap && CameraFollower.active != null;
		Alpha = Mathf.Lerp(Alpha, enable ? 1 : 0, Time.deltaTime * 10);
		canvasGroup.alpha = Alpha;
		largeUI.rectTransform.parent.gameObject.SetActive(enable);
		// Closing the map drops the selection and pan, so the next open starts at the active room.
		if (!enable)
		{
			arrowIndex = null;
			previewOffset = Vector2.zero;
			return;
		}

		// Panning runs at 1000 UI units per second at full axis input.
		previewOffset.x += (InputMgr.shared.MinimapH * 1000) * Time.deltaTime;
		previewOffset.y += (InputMgr.shared.MinimapV * 1000) * Time.deltaTime;
		playerUI.rectTransform.localPosition = previewOffset;
		Vector3 scale = Vector3.one * InputMgr.shared.MiniZoom;
		largeUI.rectTransform.localScale = scale;

		// Input priority: Roll teleports, TeleportL and TeleportR cycle the selection by list
		// order, and arrow keys step to a spatial neighbour at most every 0.3 s. Otherwise the
		// arrow is just repositioned at the current selection.
		if (InputMgr.shared.GetButtonDown("Roll", 0f))
		{
			Teleport();
		}
		else if (InputMgr.shared.TeleportL)
		{
			PlaceArrow(-1, previewOffset, scale);
		}
		else if (InputMgr.shared.TeleportR)
		{
			PlaceArrow(1, previewOffset, scale);
		}
		else if (nextNavigateTime < Time.time)
		{
			if (InputMgr.shared.GetButtonDown("ArrowR", 0f))
				Navigate(Vector2.right, previewOffset, scale);
			else if (InputMgr.shared.GetButtonDown("ArrowL", 0f))
				Navigate(Vector2.left, previewOffset, scale);
			else if (InputMgr.shared.GetButtonDown("ArrowU", 0f))
				Navigate(Vector2.up, previewOffset, scale);
			else if (InputMgr.shared.GetButtonDown("ArrowD", 0f))
				Navigate(Vector2.down, previewOffset, scale);
			else
				PlaceArrow(0, previewOffset, scale);
		}
		else
		{
			PlaceArrow(0, previewOffset, scale);
		}

		CenterUIAtRoom(largeUI.rectTransform, player.position, playerUI.rectTransform, previewOffset);
	}

	/// <summary>
	/// Converts the active room's first scene room into the player's local space and applies the
	/// map scale, so the small map moves as the player moves.
	/// </summary>
	private void CenterUIAtPlayer(RectTransform rect, Transform player)
	{
		if (!GetFirstActiveRoom(out Room first))
			return;

		var pos = first.transform.position;
		pos = player.InverseTransformPoint(pos);
		pos.Scale(rect.localScale);
		rect.localPosition = pos;
	}

	/// <summary>
	/// The map sits at the pan offset, and the player marker is the player's position relative to
	/// the first scene room, scaled and shifted by the same offset.
	/// </summary>
	private void CenterUIAtRoom(RectTransform map, Vector3 playerPos, RectTransform player, Vector3 offset)
	{
		if (!GetFirstActiveRoom(out Room first))
			return;

		map.localPosition = offset;
		Vector3 pos = first.transform.InverseTransformPoint(playerPos);
		pos.Scale(map.localScale);
		player.localPosition = pos + offset;
	}

	/// <summary>
	/// Enumerating SceneRooms can throw; any exception counts as no room. The result uses the
	/// room's implicit bool conversion.
	/// </summary>
	private bool GetFirstActiveRoom(out Room room)
	{
		room = null;
		var activeRoom = ProceduralDungeon.LayoutMgr.ActiveRoom;
		try
		{
			if (activeRoom == null || activeRoom.SceneRooms == null || !activeRoom.SceneRooms.Any())
				return false;
		}
		catch (Exception)
		{
			return false;
		}

		room = activeRoom.SceneRooms.First();
		return room;
	}

	/// <summary>
	/// Keeps only the nearest room per direction. A missing entry, or one with zero distance, is
	/// always overwritten.
	/// </summary>
	private void UpdateNavigation(Dictionary<Vector2, Neighbor> dic, Vector2 dir, ProceduralDungeon.Room room, float sqrDistance)
	{
		bool updated = false;
		if (!dic.TryGetValue(dir, out Neighbor neighbor))
		{
			updated = true;
			neighbor = new Neighbor();
			dic.Add(dir, neighbor);
		}
		updated |= Mathf.Approximately(neighbor.SqrDistance, 0) || sqrDistance < neighbor.SqrDistance;

		if (updated)
		{
			neighbor.Room = room;
			neighbor.SqrDistance = sqrDistance;
		}
	}

	/// <summary>
	/// Builds undirected room links, with duplicates in either orientation rejected. Fewer than two
	/// rooms give none, two rooms give one, and more are triangulated on GUI positions. Triangle
	/// indices map back through roomMap.Keys because Keys and Values enumerate in the same order.
	/// </summary>
	private void Triangulate()
	{
		if (navigation == null)
			navigation = new Dictionary<ProceduralDungeon.Room, Dictionary<Vector2, Neighbor>>();
		else
			navigation.Clear();
		var relations = new HashSet<Tuple<ProceduralDungeon.Room, ProceduralDungeon.Room>>();
		var add = new Action<ProceduralDungeon.Room, ProceduralDungeon.Room>((a, b) =>
		{
			if (relations.Any(m => m.Item1 == a && m.Item2 == b ||
								 m.Item1 == b && m.Item2 == a))
			{
				return;
			}
			relations.Add(Tuple.Create(a, b));
		});

		if (roomMap.Count < 3)
		{
			if (roomMap.Count == 2)
			{
				var a = roomMap.Keys.ElementAt(0);
				var b = roomMap.Keys.ElementAt(1);
				add(a, b);
			}
		}
		else
		{
			var triangulator = new Triangulator();
			var vertices = roomMap.Values.Select(m => m.Position).ToArray();
			var mesh = triangulator.CreateInfluencePolygon(vertices);
			int triCnt = mesh.Triangles.Length / 3;
			for (int i = 0; i < triCnt; ++i)
			{
				int i0 = mesh.Triangles[i * 3 + 0];
				int i1 = mesh.Triangles[i * 3 + 1];
				int i2 = mesh.Triangles[i * 3 + 2];
				var r0 = roomMap.Keys.ElementAt(i0);
				var r1 = roomMap.Keys.ElementAt(i1);
				var r2 = roomMap.Keys.ElementAt(i2);

				add(r0, r1);
				add(r0, r2);
				add(r1, r2);
			}
		}

		navigation = roomMap.ToDictionary(m => m.Key, m => new Dictionary<Vector2, Neighbor>());
		foreach (var pair in relations)
		{
			// diff points from Item2 toward Item1. With |x| above 0.7 the pair is horizontal.
			// Otherwise |y| is at least 0.714, so every pair lands in one band. For example,
			// normalized (0.6,0.8) is vertical, with Item2 below Item1.
			Vector2 diff = roomMap[pair.Item1].Position - roomMap[pair.Item2].Position;
			float sqrMagnitude = Vector2.SqrMagnitude(diff);
			diff.Normalize();

			float product = Vector2.Dot(diff, Vector2.right);
			float sign = Mathf.Sign(product);
			if (Mathf.Abs(product) > 0.7f)
			{
				if (sign > 0)
				{
					UpdateNavigation(navigation[pair.Item1], Vector2.left, pair.Item2, sqrMagnitude);
					UpdateNavigation(navigation[pair.Item2], Vector2.right, pair.Item1, sqrMagnitude);
				}
				else
				{
					UpdateNavigation(navigation[pair.Item1], Vector2.right, pair.Item2, sqrMagnitude);
					UpdateNavigation(navigation[pair.Item2], Vector2.left, pair.Item1, sqrMagnitude);
				}
			}
			else
			{
				product = Vector2.Dot(diff, Vector2.up);
				if (product > 0.7f)
				{
					UpdateNavigation(navigation[pair.Item1], Vector2.down, pair.Item2, sqrMagnitude);
					UpdateNavigation(navigation[pair.Item2], Vector2.up, pair.Item1, sqrMagnitude);
				}
				else if (product < -0.7f)
				{
					UpdateNavigation(navigation[pair.Item1], Vector2.up, pair.Item2, sqrMagnitude);
					UpdateNavigation(navigation[pair.Item2], Vector2.down, pair.Item1, sqrMagnitude);
				}
			}
		}
	}

	/// <summary>
	/// Steps from the current selection, or the active room, to the nearest neighbour in that
	/// direction. The target's box is computed in the arrow's space; if it falls outside, the map
	/// pans and the position is recomputed before the arrow moves.
	/// </summary>
	private void Navigate(Vector2 dir, Vector2 offset, Vector3 scale)
	{
		var room = ProceduralDungeon.LayoutMgr.ActiveRoom;
		int idx = SelectArrowIndex(0);
		if (idx < 0) return;
		var selectedRoom = roomMap.Keys.ElementAt(idx);
		if (navigation == null || !navigation.TryGetValue(selectedRoom, out var nav))
			return;

		if (!nav.TryGetValue(dir, out var neighbor))
			return;

		selectedRoom = neighbor.Room;
		if (!roomMap.TryGetValue(selectedRoom, out RoomGUI ui0) || !roomMap.TryGetValue(room, out RoomGUI ui1))
			return;

		Vector2 ret = CalcOtherUIPosition(ui1, ui0, offset, scale);
		Vector2 size = CalcOtherUISize(ui1, ui0.Bounds.size, scale);
		idx = FindRoomIndex(selectedRoom);
		if (MoveMap(ret, size, ref offset))
		{
			ret = CalcOtherUIPosition(ui1, ui0, offset, scale);
		}
		MoveArrow(ret, idx);
		nextNavigateTime = Time.time + 0.3f;
	}

	/// <summary>
	/// Used when cycling: if the target is outside the arrow's container, the pan resets to the
	/// active-room focus at the current zoom.
	/// </summary>
	private bool MoveMap(Vector3 otherRoomPos, ref Vector2 offset, ref Vector3 scale)
	{
		var parent = arrow.parent as RectTransform;
		if (parent.rect.Contains(otherRoomPos))
			return false;

		scale = Vector3.one * InputMgr.shared.MiniZoom;
		offset = CalcFocusOffest(largeUI.rectTransform);
		previewOffset = offset;
		largeUI.rectTransform.localScale = scale;
		SoundUtil.Play("ui_cursor", CameraFollower.active.gameObject);
		return true;
	}

	/// <summary>
	/// Pans by how far the room box's worse-placed corner sticks out of the container. For example,
	/// a container x-range of [-100,100] with a box max.x of 130 moves the offset by -30 in x,
	/// pulling the room into view.
	/// </summary>
	private bool MoveMap(Vector3 otherRoomPos, Vector2 size, ref Vector2 offset)
	{
		var parent = arrow.parent as RectTransform;
		var rect = new Bounds(parent.rect.center, parent.rect.size);
		var roomRect = new Bounds(otherRoomPos, size);
		if (rect.Contains(roomRect.min) && rect.Contains(roomRect.max))
			return false;

		Vector3? minDiff = null, maxDiff = null;
		if (!rect.Contains(roomRect.min))
		{
			var pt = rect.ClosestPoint(roomRect.min);
			minDiff = roomRect.min - pt;
		}
		if (!rect.Contains(roomRect.max))
		{
			var pt = rect.ClosestPoint(roomRect.max);
			maxDiff = roomRect.max - pt;
		}

		Vector2 diff;
		if (!minDiff.HasValue)
			diff = maxDiff.Value;
		else if (!maxDiff.HasValue)
			diff = minDiff.Value;
		else if (minDiff.Value.sqrMagnitude < maxDiff.Value.sqrMagnitude)
			diff = maxDiff.Value;
		else
			diff = minDiff.Value;

		offset += -(Vector2)diff;
		previewOffset = offset;
		SoundUtil.Play("ui_cursor", CameraFollower.active.gameObject);
		return true;
	}

	/// <summary>
	/// Gives the other room's position in this room's local space, scaled by zoom and shifted by
	/// the pan offset, which is the space the arrow and player marker use.
	/// </summary>
	private Vector2 CalcOtherUIPosition(RoomGUI thisUI, RoomGUI otherUI, Vector2 offset, Vector3 scale)
	{
		Vector2 pos = otherUI.Position;
		pos = thisUI.transform.InverseTransformPoint(pos);
		pos.Scale(scale);
		pos += offset;
		return pos;
	}

	private Vector2 CalcOtherUISize(RoomGUI thisUI, Vector2 size, Vector3 scale)
	{
		Vector3 ret = thisUI.transform.InverseTransformVector(size);
		ret.Scale(scale);
		return ret;
	}

	private void MoveArrow(Vector2 pos, int idx)
	{
		if (arrowIndex != idx)
		{
			arrowIndex = idx;
			RefreshColor(idx);
		}
		arrow.localPosition = (Vector3)pos;
	}

	/// <summary>
	/// Offset that brings the pivot point to the centre. For example, pivot (0.25,0.5), bounds
	/// 20×10 and zoom 2 give (40,20)·(-0.25,0) = (-10,0).
	/// </summary>
	private Vector2 CalcFocusOffest(RectTransform rect)
	{
		var pivot = rect.pivot - 0.5f * Vector2.one;
		var size = totalBounds.size * InputMgr.shared.MiniZoom;
		return size * pivot;
	}

	/// <summary>
	/// The index is the position in roomMap's key enumeration, matching ElementAt while the map is
	/// unchanged. A null argument falls back to the active room, and an unregistered room gives -1.
	/// </summary>
	private int FindRoomIndex(ProceduralDungeon.Room active = null)
	{
		var room = active ?? ProceduralDungeon.LayoutMgr.ActiveRoom;
		return roomMap.Keys.ToList().IndexOf(room);
	}

	/// <summary>
	/// Initializes the selection to the active room on first use and wraps around without storing
	/// the result. For example, with 5 rooms, index 4 plus 1 gives 0. MoveArrow stores the new
	/// index.
	/// </summary>
	private int SelectArrowIndex(int delta)
	{
		if (arrowIndex == null)
		{
			int val = FindRoomIndex();
			if (val < 0) return val;
			arrowIndex = val;
			RefreshColor(val);
		}

		int index = arrowIndex.Value + delta;
		if (index >= roomMap.Count)
			index = 0;
		else if (index < 0)
			index = roomMap.Count - 1;
		return index;
	}

	/// <summary>
	/// A delta of 0 only refreshes the arrow position; only cycling can pan the map.
	/// </summary>
	private void PlaceArrow(int delta, Vector2 offset, Vector3 scale)
	{
		int idx = SelectArrowIndex(delta);
		if (idx < 0) return;

		var room = ProceduralDungeon.LayoutMgr.ActiveRoom;
		var selectedRoom = roomMap.Keys.ElementAt(idx);
		if (!roomMap.TryGetValue(selectedRoom, out RoomGUI ui0) || !roomMap.TryGetValue(room, out RoomGUI ui1))
			return;

		Vector2 ret = CalcOtherUIPosition(ui1, ui0, offset, scale);
		if (delta != 0 && MoveMap(ret, ref offset, ref scale))
		{
			ret = CalcOtherUIPosition(ui1, ui0, offset, scale);
		}
		MoveArrow(ret, idx);
	}

	/// <summary>
	/// The active room always shows the Current color, even when selected, and an index of -1
	/// highlights nothing. Each call requests a re-render.
	/// </summary>
	private void RefreshColor(int index)
	{
		for (int i = 0; i < roomMap.Count; ++i)
		{
			var pair = roomMap.ElementAt(i);
			if (pair.Key == ProceduralDungeon.LayoutMgr.ActiveRoom)
			{
				pair.Value.ChangeColor(palette.Current);
			}
			else if (i == index)
			{
				pair.Value.ChangeColor(palette.Selected);
			}
			else
			{
				pair.Value.ChangeColor(palette.Normal);
			}
		}

		shouldRender = true;
	}

	/// <summary>
	/// Picks the first room whose bounds contain the mouse in map-camera space. With none,
	/// FindRoomIndex(null) highlights the active room's index.
	/// </summary>
	void HandleMouseCursor()
	{
		ProceduralDungeon.Room selected = null;
		var pos = (Vector2)camera.ScreenToWorldPoint(Input.mousePosition);
		foreach (var pair in roomMap)
		{
			if (pair.Value.Bounds.Contains(pos))
			{
				selected = pair.Key;
				break;
			}
		}

		int idx = FindRoomIndex(selected);
		RefreshColor(idx);
	}

	/// <summary>
	/// Blocked in boss rooms, when the layout manager has a previous state, when any door in the
	/// current rooms is locked, or when the target is the current room. The entrance finder must
	/// reach the target from the current room. Input is disabled and Roll cleared so the press
	/// cannot fire again during the transition.
	/// </summary>
	private void Teleport()
	{
		if (arrowIndex == null)
			return;

		var cur = ProceduralDungeon.LayoutMgr.ActiveRoom;
		if (cur.Config.Category == ProceduralDungeon.RoomCategory.Boss)
			return;
		if (ProceduralDungeon.LayoutMgr.HasPrevState)
			return;
		if (cur.SceneRooms.Any(m => m.Doors.Any(d => d.Locked)))
			return;

		ProceduralDungeon.Room selected = roomMap.Keys.ElementAt(arrowIndex.Value);
		if (selected == cur)
			return;

		var graph = ProceduralDungeon.LayoutMgr.Graph;
		var finder = new ProceduralDungeon.RoomEntranceFinder(selected);
		graph.Traverse(finder, false, true, cur);
		if (finder.Door == null)
			return;

		SoundUtil.Play("ui_ok", CameraFollower.active.gameObject);
		InputMgr.shared.bEnable = false;
		InputMgr.shared.ClearButtonDown("Roll");
		UnitUtility.EnableInput(false, "Dialog");
		StartCoroutine(CoTeleport(selected, finder.Door));
	}

	/// <summary>
	/// The player faces down and the frame is waited out. With the effect prefab, the disappear
	/// animation plays, the room change is scheduled 0.7 s later and the player is hidden a frame
	/// after that. Without it, the player hides and the change starts at once.
	/// </summary>
	private IEnumerator CoTeleport(ProceduralDungeon.Room room, ProceduralDungeon.Door door)
	{
		var player = CameraFollower.active.gameObject;
		var uc = player.GetComponent<UnitController>();
		uc.Orientation = UnitOrientation.DOWN;

		yield return null;

		var prefab = Resources.Load<SkeletonAnimation>("VisualEffect/Teleport");
		if (prefab)
		{
			var sfx = Instantiate(prefab, uc.Body.position, Quaternion.identity);
			Destroy(sfx.gameObject, 3);

			yield return null;

			sfx.AnimationState.SetAnimation(0, "disappear", false);

			StartCoroutine(CoChangeRoom(room, door, 0.7f));

			yield return null;

			player.SetActive(false);
		}
		else
		{
			player.SetActive(false);

			StartCoroutine(CoChangeRoom(room, door, 0));
		}
	}

	/// <summary>
	/// After the delay, the screen fades and waits 0.5 s before the active room switches through
	/// the chosen door.
	/// </summary>
	private IEnumerator CoChangeRoom(ProceduralDungeon.Room room, ProceduralDungeon.Door door, float delay = 0)
	{
		yield return new WaitForSeconds(delay);
		LoadingImageEffect.FadeIn();
		yield return new WaitForSeconds(0.5f);
		ProceduralDungeon.LayoutMgr.ChangeActiveRoom(room, door);
	}
	#endregion
}
