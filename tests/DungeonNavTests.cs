/*
 * Integration tests for three areas: tilemap walkability and unit navigation, NPC shops driven by
 * Fungus flowcharts, and the layout of planned rooms and corridors. Helpers build the scene
 * objects inactive, wire them, then activate them, so components wake on a finished setup. Layer
 * paints tilemap layers and Cells lists the cells to paint; Block adds a counting command to a
 * flowchart block; Relic registers a relic's database row and pickup prefab; PlanRoom makes a
 * planned room with one door. Each test advances time with Engine.Step or Engine.Run and ends by
 * asserting that no errors were logged.
 */
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime;
using Mivador;
using NorviLor;
using ProceduralDungeon;
using SeldaVan;
using UnitSpawn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Tilemaps;
using Xunit;
using PDRoom = ProceduralDungeon.Room;

public class DungeonNavTests : TestWorld
{
    /// A tilemap layer of the level's Grid, painted before it wakes (as the scene holds it).
    static Tilemap Layer(GameObject parent, string name, IEnumerable<Vector2Int> cells, params System.Type[] components)
    {
        var go = Child(parent, name);
        // The layer stays inactive until the caller activates it, so nothing on it wakes before
        // its cells are painted. Every caller must call SetActive(true) itself.
        go.SetActive(false);
        var map = go.AddComponent<Tilemap>();
        go.AddComponent<TilemapRenderer>();
        // Every cell of the layer holds this same Tile instance, so changing the sprite through
        // one cell's tile changes it for all of them.
        var tile = ScriptableObject.CreateInstance<Tile>();
        foreach (var c in cells) map.SetTile(new Vector3Int(c.x, c.y, 0), tile);
        // Components are added after painting, so once the layer is activated they see a fully
        // painted map.
        foreach (var c in components) go.AddComponent(c);
        return map;
    }

    static IEnumerable<Vector2Int> Cells(int x0, int x1, int y0, int y1)
    {
        // Both ranges are inclusive and x is the outer loop: Cells(0, 7, 0, 4) yields 8 × 5 = 40
        // cells, column by column. If x1 < x0 or y1 < y0, nothing is yielded.
        for (int x = x0; x <= x1; x++)
            for (int y = y0; y <= y1; y++)
                yield return new Vector2Int(x, y);
    }

    // ---- tilemap walkability and grid navigation ----

    [Fact]
    public void AUnitNavigatesAroundAClosedGateAndWalksStraightOnceItOpens()
    {
        // Grid: the map layer (TileMapMgr), a room 8x5 floor, a gate across x=3 (y 0..3), a blocked cell at (5,2)
        var grid = new GameObject("Grid", typeof(Grid));
        // This layer has no cells; it only carries TileMapMgr, whose Data the test reads through
        // TileMapMgr.current.
        var mgr = Layer(grid, "Map", new Vector2Int[0], typeof(TileMapMgr));
        // The floor covers x 0..7 and y 0..4, so (8, 1) lies off the room.
        var room = Layer(grid, "Room", Cells(0, 7, 0, 4), typeof(TileMapRoom));
        // The gate is a child of the Room layer and covers (3, 0)..(3, 3), leaving (3, 4) open as
        // the only way past x = 3.
        var gate = Layer(room.gameObject, "Gate", Cells(3, 3, 0, 3), typeof(TilemapGate));
        var block = new GameObject("Crate", typeof(BoxCollider2D));
        block.SetActive(false);
        // The crate is centred in cell (5, 2), and its 0.8 box stays inside that one cell.
        block.transform.position = new Vector3(5.5f, 2.5f);
        block.GetComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
        block.AddComponent<TileMapBlockArea>();
        // Everything is activated together, after the whole setup is done.
        foreach (var go in new[] { mgr.gameObject, room.gameObject, gate.gameObject, block }) go.SetActive(true);

        // an NPC that navigates (BDGameObjectNavigateTo) to a target beyond the gate
        var target = new GameObject("Target").transform;
        target.position = new Vector3(6.5f, 1.5f);
        var npc = new GameObject("Npc");
        npc.SetActive(false);
        // The NPC starts at the centre of cell (1, 1) and the target is cell (6, 1). With the gate
        // closed, the only route runs up through row 4.
        npc.transform.position = new Vector3(1.5f, 1.5f);
        npc.AddComponent<UnitController>().HP = 10;
        Child(npc, "Spine", typeof(Spine.Unity.SkeletonAnimation));
        npc.AddComponent<UnitActionMgr>().AllActionCategories.Add(new UnitActionMgrItem { ActionGroupClassName = "UnitDefaultActionGroup" });
        npc.AddComponent<UnitMoveController>().Speed = 4f;
        var bt = npc.AddComponent<BehaviorTree>();
        bt.GetBehaviorSource().RootTask = new BDGameObjectNavigateTo { UnitMove = new SharedGameObject(), PosTarget = target, Tolerance = 0.1f };

        // Data is fetched once here, and later asserts use the same reference, including after the
        // gate opens.
        var data = TileMapMgr.current.Data;
        Engine.Step(3);
        Assert.True(data.IsWalkable(1, 1));
        Assert.False(data.IsWalkable(3, 1));   // the gate
        Assert.True(data.IsWalkable(3, 4));    // the gap above it
        Assert.False(data.IsWalkable(5, 2));   // under the crate
        Assert.False(data.IsWalkable(8, 1));   // off the room
        // The test expects the crate's object to be gone after these frames while its cell stays
        // blocked.
        Assert.True(block == null);

        // The NPC is enabled only after the walkability data is built.
        npc.SetActive(true);
        var trail = new List<Vector3>();
        // The loop runs at most 150 frames and stops early once the NPC is within 0.01 of the
        // target.
        for (int i = 0; i < 150 && Vector3.Distance(npc.transform.position, target.position) > 0.01f; i++)
        {
            Engine.Step();
            trail.Add(npc.transform.position);
        }
        Assert.Equal(target.position.x, npc.transform.position.x, 2);
        Assert.Equal(target.position.y, npc.transform.position.y, 2);
        Assert.All(trail, p => Assert.True(data.IsWalkable(p), "stepped on a blocked cell at " + p));
        // A trail that reached y ≥ 4 went through the gap above the gate rather than through it.
        Assert.True(trail.Max(p => p.y) >= 4f);  // through the gap

        // the gate opens: the way is free again and the path is a straight line
        gate.gameObject.SetActive(false);
        // Disabling the gate frees its cells in the same data object, with no rescan step.
        Assert.True(data.IsWalkable(3, 1));
        var path = UnitNavigation.Navigate(new Vector3(6.5f, 1.5f), new Vector3(0.5f, 1.5f), data);
        // With the gate open, the expected path has only two nodes, start and end, so it has no
        // waypoints.
        Assert.Equal(new[] { new Vector3(6.5f, 1.5f), new Vector3(0.5f, 1.5f) }, path.Select(n => n.Target));
        // (9.5, 1.5) is off the room, so no path is returned.
        Assert.Empty(UnitNavigation.Navigate(new Vector3(6.5f, 1.5f), new Vector3(9.5f, 1.5f), data));
        Assert.Empty(Errors);
    }

    /// A flowchart command that notes it ran (the block the NPC's flowchart goes on with).
    class Reached : Fungus.Command
    {
        public int Count;
        public System.Action Call;
        /// <summary>
        /// Call runs before Continue, so whatever the callback starts happens before the block
        /// moves on. Count lets tests check how often the block was entered.
        /// </summary>
        public override void OnEnter() { Count++; Call?.Invoke(); Continue(); }
    }

    static Reached Block(Fungus.Flowchart flow, string name)
    {
        // Each call adds one new block holding a single Reached command.
        var cmd = flow.gameObject.AddComponent<Reached>();
        flow.AddBlock(name).CommandList.Add(cmd);
        return cmd;
    }

    /// A relic's pickup prefab under Resources/PassiveSkill with its skill and its row in passive_skill.
    static PassiveSkill_ItemPickUp Relic(long id, string name)
    {
        // The row supplies the English name that the rows' titles are later checked against.
        DbUtil.active.Execute($"insert into passive_skill (id, category, name_en, desc_en) values ({id}, 1, '{name}', 'about {name}')");
        var skill = new GameObject("Passive_" + id, typeof(PassiveSkillBase), typeof(MonitorAlways));
        // The ID is stored as a string; relic 42 is later expected as "42" among the learned
        // skills.
        skill.GetComponent<PassiveSkillBase>().IDPassive = id.ToString();
        var pickup = new GameObject("pickup_" + id);
        pickup.SetActive(false);
        pickup.AddComponent<PassiveSkill_ItemPickUp>().PassiveSkillPrefab = Resources.MakeAsset(skill);
        Child(pickup, "icon", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
        // The id is padded to four digits: id 41 registers "PassiveSkill/Passive_pickup_0041".
        Resources.Register($"PassiveSkill/Passive_pickup_{id:D4}", Resources.MakeAsset(pickup));
        return pickup.GetComponent<PassiveSkill_ItemPickUp>();
    }

    // ---- camp and NPC shops via Fungus ----

    [Fact]
    public void TheCombatSkillNpcOffersRelicsAtTheCampAndTeachesThePickedOne()
    {
        new GameObject("DbUtil").AddComponent<DbUtil>();
        PrefsUtil.Initialize();
        LocalizeUtil.ChangeSuffix("en");
        // An EventSystem is needed for the current-selection check and for the move and submit
        // events sent later.
        new GameObject("EventSystem", typeof(EventSystem));
        var player = new GameObject("Player") { tag = "Player" };
        var uc = player.AddComponent<UnitController>();
        uc.HP = 100;
        var wallet = player.AddComponent<PlayerWallet>();
        player.AddComponent<CameraFollower>();
        // The player is registered under the local client's index.
        Singleton<UnitMgr>.shared.AddUnitToDict(Singleton<GameNetWorkMgr>.shared.ClientIndex, player);
        var thorns = Relic(41, "Thorns");
        var swift = Relic(42, "Swift Feet");

        // the prefabs: a priced relic row, and the selector panel the rows go into
        var row = new GameObject("PassiveSkillPriceToggle", typeof(RectTransform), typeof(Toggle));
        row.SetActive(false);
        var tip = row.AddComponent<UIPanelItemTooltips>();
        tip.Icon = Child(row, "Icon", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
        tip.Title = Child(row, "Title", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        tip.Description = Child(row, "Desc", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        tip.Price = Child(row, "Price", typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        // The row and panel prefabs are registered under UI/ resource paths.
        Resources.Register("UI/PassiveSkillPriceToggle", Resources.MakeAsset(row));
        var panel = new GameObject("ItemSelector", typeof(RectTransform));
        panel.SetActive(false);
        Child(panel, "List", typeof(RectTransform), typeof(ToggleGroup));
        var selector = panel.AddComponent<UIPanelItemSelector>();
        Set(selector, "rupeeLabel", Child(panel, "Rupee", typeof(RectTransform), typeof(Text)).GetComponent<Text>());
        Set(selector, "cancelTip", Child(panel, "CancelTip", typeof(RectTransform)));
        Resources.Register("UI/ItemSelector", Resources.MakeAsset(panel));

        // the camp: the Route object and the skill NPC with its flowchart
        var route = new GameObject("Route").AddComponent<Route>();
        var npcGo = new GameObject("SkillNpc");
        npcGo.SetActive(false);
        var flow = npcGo.AddComponent<Fungus.Flowchart>();
        var learned = Block(flow, "Learned");
        var end = Block(flow, "End");
        var npc = npcGo.AddComponent<CombatSkillNpc>();
        Set(npc, "route", route);
        Set(npc, "skills", new[] { thorns, swift });
        npcGo.SetActive(true);
        Engine.Step(2);
        // Coins are set only after the start frames, so they are in place when the options are
        // shown.
        wallet.Coins = 500;

        npc.ShowSkillOptions(flow, "Learned");
        Engine.Step(3);
        var open = Object.FindObjectOfType<UIPanelItemSelector>();
        // The panel holds the selection, so the move and submit events below go to it.
        Assert.Same(open.gameObject, EventSystem.current.currentSelectedGameObject);
        var rows = open.GetComponentsInChildren<UIPanelItemTooltips>();
        Assert.Equal(new[] { "Thorns", "Swift Feet" }, rows.Select(r => r.Title.text));
        // Each row's price text holds the relic price between a closing and an opening tag.
        Assert.All(rows, r => Assert.Contains(">" + PassiveSkillShop.RelicPrice + "<", r.Price.text));

        // Moving down selects the second row, Swift Feet; submitting buys it, and "42" is expected
        // as the only learned skill.
        ExecuteEvents.Execute(open.gameObject, new AxisEventData(EventSystem.current) { moveDir = MoveDirection.Down }, ExecuteEvents.moveHandler);
        ExecuteEvents.Execute(open.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        Engine.Step(40); // the panel pauses the battle: its half-second wait is real time
        Assert.True(open == null);
        Assert.Equal(new[] { "42" }, uc.ThePassiveSkillMgr.AllSkills().Select(s => s.ID));
        Assert.Equal(1, learned.Count);
        // A successful purchase continues in the named block, Learned, and not in End.
        Assert.Equal(0, end.Count);

        // the next visit offers only what is left; a player who can't afford it can't pick it
        wallet.Coins = 10;
        npc.ShowSkillOptions(flow, "Learned");
        Engine.Step(3);
        open = Object.FindObjectOfType<UIPanelItemSelector>();
        var left = Assert.Single(open.GetComponentsInChildren<UIPanelItemTooltips>());
        Assert.Equal("Thorns", left.Title.text);
        Assert.StartsWith("<color=#FF0000>", left.Price.text);
        ExecuteEvents.Execute(open.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
        Engine.Step(40);
        Assert.True(open != null);
        Assert.Single(uc.ThePassiveSkillMgr.AllSkills());
        Assert.Equal(1, learned.Count);
        Assert.Empty(Errors);
    }

    [Fact]
    public void TheSouvenirNpcThrowsOutThePickedSouvenirAndSendsAMissingBlockToEnd()
    {
        var studioGo = new GameObject("SylariaStudio");
        studioGo.SetActive(false);
        studioGo.transform.position = new Vector3(2, 3);
        var flow = studioGo.AddComponent<Fungus.Flowchart>();
        var studio = studioGo.AddComponent<SylariaStudio>();
        var developer = Child(studioGo, "Developer").transform;
        var spawn = new GameObject("SpawnPoint").transform;
        spawn.position = new Vector3(4, 1);
        Set(studio, "developer", developer);
        Set(studio, "spawnPoint", spawn);
        // Three inactive souvenir prefabs, indexed 0 to 2.
        Set(studio, "prefabs", new[] { "Mug", "Poster", "Figure" }.Select(n => { var g = new GameObject(n); g.SetActive(false); return Resources.MakeAsset(g); }).ToArray());
        var buy = Block(flow, "Buy");
        // Entering the Buy block calls SelectSouvenir.
        buy.Call = studio.SelectSouvenir;
        var end = Block(flow, "End");
        studioGo.SetActive(true);

        // When the named block does not exist, the flow goes on in End.
        studio.ShowSouvenirs(flow, "NoSuchBlock");
        Assert.Equal(1, end.Count);

        studio.ShowSouvenirs(flow, "Buy");
        var menu = Fungus.MenuDialog.GetMenuDialog();
        // The test expects four active menu buttons for the three souvenirs.
        Assert.Equal(4, menu.CachedButtons.Count(b => b.gameObject.activeSelf));
        // Choice 1 picks the second prefab, so a "Poster(Clone)" is expected.
        menu.Choose(1);
        Assert.Equal(1, buy.Count);
        // Each 0.6 s step reaches one stage. First the developer flips, then the souvenir appears
        // under the spawn point, and finally it is unparented at the spawn position while the
        // developer faces forward again.
        Engine.Run(0.6f);
        Assert.Equal(-1f, developer.localScale.x);   // the developer turns round to fetch it
        Engine.Run(0.6f);
        var souvenir = GameObject.Find("Poster(Clone)");
        Assert.Same(spawn, souvenir.transform.parent);
        Engine.Run(0.6f);
        Assert.Null(souvenir.transform.parent);
        Assert.Equal(spawn.position, souvenir.transform.position);
        Assert.Equal(1f, developer.localScale.x);
        Assert.Empty(Errors);
    }

    // ---- corridors and room debug ----

    static PDRoom PlanRoom(int id, Vector2 at, DoorConfiguration door)
    {
        var cfg = ScriptableObject.CreateInstance<RoomConfiguration>();
        cfg.name = cfg.SceneName = "room" + id;
        // A 5 × 5 grid at 1.28 units per cell gives a 6.4-unit room, which is the gizmo scale
        // checked below.
        cfg.Grids = new Vector2Int(5, 5);
        door.Room = cfg;
        var room = new PDRoom(id, cfg) { Position = at };
        // The door refers back to this room's configuration before it is added at the 1.28 grid
        // size.
        room.AddCustomDoors(new[] { door }, 1.28f);
        return room;
    }

    [Fact]
    public void ACorridorBetweenTwoPlannedRoomsIsLaidWithStraightAndCornerTiles()
    {
        var asset = ScriptableObject.CreateInstance<CorridorAsset>();
        // One prefab is made for each corridor category, and its sprite is named after that
        // category.
        asset.Configurations = System.Enum.GetValues(typeof(CorridorAsset.Category)).Cast<CorridorAsset.Category>().Select(c =>
        {
            var tile = new GameObject("corridor_" + c);
            tile.SetActive(false);
            var sprite = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
            sprite.name = c.ToString();
            Child(tile, "sprite", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = sprite;
            return new CorridorAsset.Config { Category = c, Prefab = Resources.MakeAsset(tile) };
        }).ToArray();
        var a = PlanRoom(1, Vector2.zero, new DoorConfiguration { Dir = Door.Dir.Right });
        // Room b is placed ten grid cells (10 × 1.28 = 12.8) up and to the right of a.
        var b = PlanRoom(2, new Vector2(12.8f, 12.8f), new DoorConfiguration { Dir = Door.Dir.Down });

        // the room gizmo follows its plan, and dragging it moves the room
        var gizmo = new GameObject("RoomDebug").AddComponent<RoomDebug>();
        gizmo.SetRoom(b);
        Assert.Equal(new Vector3(12.8f, 12.8f), gizmo.transform.position);
        Assert.True(Vector3.Distance(new Vector3(6.4f, 6.4f), gizmo.transform.localScale) < 1e-4f);
        // 11.52 is one grid cell (1.28) below 12.8; a single frame copies the dragged position
        // back into b.Position.
        gizmo.transform.position = new Vector3(12.8f, 11.52f);
        Engine.Step();
        Assert.Equal(new Vector2(12.8f, 11.52f), b.Position);

        // Joining a's right door to b's down door needs a single bend, at (12.8, 0): the path runs
        // horizontally, then vertically.
        var corridor = Corridor.Create(a.GetDoor(Door.Dir.Right), b.GetDoor(Door.Dir.Down), 1.28f);
        Assert.Equal(new[] { new Vector2(12.8f, 0) }, corridor.Points);
        var go = corridor.CreateQuad(1.28f, asset.InitPrefabs());
        var tiles = go.transform.Cast<Transform>().Select(t => t.name.Split('_')[0]).ToList();
        // The expected tiles are eight horizontal, one UL corner and six vertical, taken from the
        // first part of each child's name.
        Assert.Equal("H H H H H H H H UL V V V V V V", string.Join(" ", tiles));

        // a painted corridor layer baked into one mesh (TilemapToMesh has no caller: its private step is invoked)
        var grid = new GameObject("Grid", typeof(Grid), typeof(TilemapToMesh));
        var floor = Layer(grid, "Floor", Cells(0, 2, 0, 0));
        floor.GetComponent<TilemapRenderer>().sortingOrder = 7;
        // All three cells share one Tile, so the loop sets the same sprite each time.
        foreach (var c in Cells(0, 2, 0, 0)) ((Tile)floor.GetTile(new Vector3Int(c.x, c.y, 0))).sprite = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
        floor.gameObject.SetActive(true);
        // ConvertTilemap is private and is called through reflection.
        typeof(TilemapToMesh).GetMethod("ConvertTilemap", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(grid.GetComponent<TilemapToMesh>(), new object[] { floor, new Vector2(1.28f, 1.28f) });
        var baked = grid.transform.Find("Floor - combined");
        Assert.False(floor.gameObject.activeSelf);
        // Three cells bake into three quads of four vertices each, giving 12 vertices. The source
        // layer is deactivated, and its sorting order 7 carries over to the baked renderer.
        Assert.Equal(12, baked.GetComponent<MeshFilter>().mesh.vertices.Length);
        Assert.Equal(7, baked.GetComponent<MeshRenderer>().sortingOrder);
        Assert.Empty(Errors);
    }
}
