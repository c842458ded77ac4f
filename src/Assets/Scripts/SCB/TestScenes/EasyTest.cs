/*
 * A debug overlay for test scenes that appears while this object's Area is current and Tab is
 * held. It pauses 2D physics and draws a next-scene button, the active scene name, the units in
 * the current area, a sorted list of spawnable prefabs and toggles for the scene's root objects.
 * Start fills the name-to-prefab table and the root snapshot that OnGUI reads. Clicking a prefab
 * spawns it near the camera on the nearest pathfinding node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mivador;
using Pathfinding;
using LordeTo;
using SeldaVan;
using NorviLor;
using UnitSpawn;
using UnityEngine;

public class EasyTest : MonoBehaviour
{
    [SerializeField]
    private GameObject[] objects;

    /// <summary>
    /// Display name to prefab. The category prefix keeps names apart across kinds, and a later
    /// prefab with the same name replaces the earlier one.
    /// </summary>
    Dictionary<string, GameObject> prefabs;
    string[] names;
    Vector2 scroll;
    Vector2 objScroll;
    Collider2D collider;
    Area parentArea;
    NextSceneTrigger nextSceneTrigger;
    private Dictionary<GameObject, bool> rootGameObjects;

    private void Awake()
    {
        Cursor.lockState = CursorLockMode.None;

        prefabs = new Dictionary<string, GameObject>();

        collider = GetComponent<Collider2D>();

        // Used only when no array was assigned: three environment prefabs plus the prefabs under
        // Resources/PassiveSkill, with Union dropping duplicates.
        if (objects == null)
        {
            objects = new GameObject[]
                {
                Resources.Load<GameObject>("Environment/OilBarrel"),
                Resources.Load<GameObject>("Environment/WoodBarrel"),
                Resources.Load<GameObject>("Environment/Spine_GunPowderBarrel")
                }.Union(Resources.LoadAll<GameObject>("PassiveSkill")).ToArray();
        }

        parentArea = GetComponent<Area>();
        // Inactive children are searched too, since the trigger may start disabled;
        // GetComponent<Area> has to find an Area on this object.
        nextSceneTrigger = parentArea.GetComponentInChildren<NextSceneTrigger>(true);
    }

    private IEnumerator Start()
    {
        // Each distinct prefab referenced by the weapon data groups; null entries are skipped
        // below.
        var allowPrefabs = SeldaVan.WeaponDataProviderMgr.shared.ListGroup.SelectMany(m => m.Items).SelectMany(m => m.ListPrefabs).Distinct();

        var sb = new StringBuilder();
        foreach (var item in allowPrefabs.Where(m => m != null))
        {
            string name = "? ? ?";
            var GeneratedPrefab = item.GetComponentInChildren<IItemPickUp>();
            if (GeneratedPrefab is WeaponBase)
            {
                var weapon = GeneratedPrefab as WeaponBase;
                name = string.Format("武器：{0}-{1}", weapon.WeaponCategoryName, weapon.WeaponDisplayNameID);
                prefabs[name] = item;
            }
            else if (GeneratedPrefab is PassiveSkill_ItemPickUp)
            {
                var skill = (GeneratedPrefab as PassiveSkill_ItemPickUp).PassiveSkillPrefab.GetComponent<PassiveSkillBase>();
                name = string.Format("祝福：{0}-{1}", skill.Name, skill.ID);
                prefabs[name] = item;
            }
            else if (GeneratedPrefab is ItemBase)
            {
                var item_ = GeneratedPrefab as ItemBase;
                if (string.IsNullOrWhiteSpace(item_.ItemDescriptionTitle))
                {
                    name = string.Format("道具：{0}", item.name);
                }
                else
                {
                    name = string.Format("道具：{0}", item_.ItemDescriptionTitle);
                }
                prefabs[name] = item;
            }
            else
            {
                // Pickups of none of the three kinds are only logged, not added to the table.
                name = item.name;
            }

            sb.AppendFormat("{0}\n", name);
        }

        // Enemy prefabs from all spawn configs under Resources/Spawners, deduplicated, with
        // missing ones dropped by the Unity null check.
        var allUnitsPrefabs = Resources.LoadAll<UnitSpawnConfig>("Spawners").SelectMany(m => m.Units).Select(m => m.Prefab).Distinct().Where(m => m);
        foreach (var item in allUnitsPrefabs)
        {
            var name = string.Format("敌人：{0}", item.name);
            prefabs[name] = item;
        }

        if (objects != null)
            foreach (var item in objects)
            {
                if (item == null)
                    continue;

                var name = string.Format("其他：{0}", item.name);
                prefabs[name] = item;
            }

        if (Application.isEditor && sb.Length > 0)
            Debug.Log(sb.ToString());

        // Sorted once here, and OnGUI indexes prefabs through this array, so the list is ordered
        // by the full prefixed name.
        names = prefabs.Keys.OrderBy(m => m).ToArray();

        while (Camera.main == null)
            yield return null;

        // Records each root object's active state at this moment so the toggles start in step with
        // the scene.
        rootGameObjects = FindObjectsOfType<Transform>().Where(m => m.parent == null).ToDictionary(m => m.gameObject, m => m.gameObject.activeSelf);
    }

    private void OnGUI()
    {
        // Leaving the menu, by releasing Tab or with another area current, lets physics run again
        // after the pause set in ShowAllItems.
        if (Area.Current != parentArea || !Input.GetKey(KeyCode.Tab))
        {
            Physics2D.autoSimulation = true;
            return;
        }

        ShowNextLevel();

        ShowActiveScene();

        ShowUnitsInRoom();

        ShowAllItems();
    }

    private void ShowNextLevel()
    {
        // GUI.skin.button is shared, so this font change carries over to later buttons drawn with
        // the skin.
        var style = GUI.skin.button;

        style.fontSize = 30;
        style.fontStyle = FontStyle.Bold;
        var content = new GUIContent("Goto Next Level");
        var size = style.CalcSize(content);
        // Unity's object-to-bool conversion disables the button once the trigger is missing or
        // cleared after a click, so the next scene loads from here only once.
        GUI.enabled = nextSceneTrigger;
        if (GUI.Button(new Rect(Vector2.zero, size * 1.2f), content))
        {
            // Activated first because the trigger may have been found while inactive.
            nextSceneTrigger.gameObject.SetActive(true);
            nextSceneTrigger.LoadNextScene();

            nextSceneTrigger = null;
        }
        GUI.enabled = true;
    }

    private void ShowAllItems()
    {
        Physics2D.autoSimulation = false;
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
        GUI.depth = int.MinValue;
        int width = Screen.width / 3;

        var style = GUI.skin.button;
        style.fontSize = 30;
        style.fontStyle = FontStyle.Bold;

        var player = UnitMgr.shared.GetUnit(GameNetWorkMgr.shared.ClientIndex);

        // A centered column a third of the screen wide; on a 1920-wide screen it spans x 640 to
        // 1280, with 60 pixels of content per name.
        scroll = GUI.BeginScrollView(new Rect((Screen.width - width) / 2, 0, width, Screen.height), scroll, new Rect(0, 0, width - 60, names.Length * 60));
        for (int i = 0; i < names.Length; i++)
        {
            var obj = names[i];
            var item = prefabs[obj];
            var color = Color.white;
            var IsSkill = item.GetComponent<PassiveSkill_ItemPickUp>();
            // Passive skills the local player already holds, matched by ID, are drawn red.
            if (IsSkill != null && IsSkill.PassiveSkillPrefab && player != null)
            {
                var p = player.GetComponent<UnitController>();
                var skillD = IsSkill.PassiveSkillPrefab.GetComponent<IPassiveSkill>();
                if (p.ThePassiveSkillMgr.Contains(skillD.ID))
                {
                    color = Color.red;
                }
            }
            GUI.contentColor = color;
            if (GUI.Button(new Rect(30, i * 60, width - 60, 60), obj))
            {
                InstantiatePrefab(item);
            }
            GUI.contentColor = Color.white;
        }
        GUI.EndScrollView();

        // The content height counts each stored entry, including roots destroyed since startup,
        // which are skipped below without taking a row.
        objScroll = GUI.BeginScrollView(new Rect(80, 200, 320, 600), objScroll, new Rect(0, 0, 300, 30 * rootGameObjects.Count));
        var items = rootGameObjects.Keys.ToArray();
        var i2 = 0;
        foreach (var item in items)
        {
            if (item == null)
                continue;

            var toggled = GUI.Toggle(new Rect(0, i2++ * 30, 300, 30), rootGameObjects[item], item.name);
            // Once any control changes, GUI.changed stays set for the rest of this pass, so later
            // toggles also rewrite their entries with the values they already had.
            if (GUI.changed)
            {
                item.SetActive(toggled);
                rootGameObjects[item] = toggled;
            }
        }
        GUI.EndScrollView();
    }

    private void ShowUnitsInRoom()
    {
        if (LordeTo.Area.Current == null)
            return;

        var sb = new StringBuilder();
        sb.AppendLine("Units In Room:");
        foreach (var item in LordeTo.Area.Current.Units)
        {
            sb.AppendLine(item.name);
        }

        var content = sb.ToString();

        int size;
        var style = GUI.skin.label;
        size = style.fontSize;
        style.fontSize = 20;
        int width = Screen.width / 3;
        // The text is drawn twice, black and then white one pixel over, to give it a shadow, and
        // the saved font size is restored afterwards.
        GUI.color = Color.black;
        GUI.Label(new Rect(Screen.width - width, 0, width, Screen.height), content);
        GUI.color = Color.white;
        GUI.Label(new Rect(Screen.width - width + 1, 1, width, Screen.height), content);

        style.fontSize = size;
    }

    private void ShowActiveScene()
    {
        var style = GUI.skin.label;
        var size = style.fontSize;
        style.fontSize = 20;

        var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
        var text = scene.name;
        var rect = new Rect(0, Screen.height - 30, 300, 30);
        GUI.color = Color.black;
        GUI.Label(rect, text);
        rect.x += 1;
        rect.y += 1;
        GUI.color = Color.white;
        GUI.Label(rect, text);

        style.fontSize = size;
    }

    private void InstantiatePrefab(GameObject prefab)
    {
        // The instance is parented under this object and placed within 0.5 units of the camera
        // follower's position.
        var npc = Instantiate(prefab, transform);
        Vector2 pos = CameraFollower.active.transform.position;
        pos += UnityEngine.Random.insideUnitCircle * 0.5f;

        if (collider)
        {
            // This object's collider is off during the rescan so it does not block the graph, then
            // it is restored.
            collider.enabled = false;
            AstarPath.active.Scan(null);
            collider.enabled = true;
        }

        Vector2 realPos = pos;
        //如果是在区域内，避免出生在地图外面的问题。

        if (Area.Current)
        {
            var refNavGraph = default(NavGraph);

            // The graph named like the current Area is preferred, else the first graph, and the
            // point is clamped to that graph's nearest node.
            var navGraphs = AstarPath.active.graphs.Where(m => m.name.Equals(Area.Current.name));
            if (navGraphs.Count() > 0)
            {
                refNavGraph = navGraphs.First();
            }
            else if (AstarPath.active.graphs.Length > 0)
            {
                refNavGraph = AstarPath.active.graphs[0];
            }

            if (refNavGraph != null)
            {
                realPos = refNavGraph.GetNearest(pos).clampedPosition;
            }
        }

        npc.transform.position = realPos;
    }
}
