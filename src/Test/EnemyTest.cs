/*
 * On-screen test harness. It builds one list of test items from unit prefabs and Spine assets,
 * then draws a grid of item names at the top and, once an item is chosen, a grid of that item's
 * actions at the bottom. Picking an item deselects the previous one and selects the new one;
 * picking an action plays it. UnitAudio previews a unit prefab with its AI disabled and lists the
 * Spine animations gathered from its UnitActionMgr.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnitSpawn;
using SeldaVan;
using System.Linq;
using System.Text;
using Spine.Unity;

namespace Test
{
    public class EnemyTest : MonoBehaviour
    {



        [SerializeField]
        GUISkin skin;
        [SerializeField]
        GameObject[] unitPrefabs;
        [SerializeField]
        SkeletonDataAsset[] spineAnims;

        string[] unitNames;
        string[] unitActions;

        int index = -1;

        float nameW, nameH, animW, animH;
        List<ITestItem> items;

        void Awake()
        {
            if (!skin)
            {
                skin = GUI.skin;
            }
            // Prefab items come first, then Spine items. Union compares by reference and every
            // item is a new object, so none is removed, and positions in unitNames match positions
            // in items.
            items = unitPrefabs.Select(m => new UnitAudio(m))
                .Cast<ITestItem>()
                .Union(spineAnims.Select(m => new AnimAudio(m))).ToList();
            unitNames = items.Select(m => m.Name).ToArray();

            // Shows and unlocks the cursor so the GUI grids can be clicked.
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        void OnGUI()
        {
            // Sizes are measured once, on the first OnGUI call, as the widest and tallest button
            // among the names.
            if (Mathf.Approximately(nameW, 0))
            {
                CalculateSize(unitNames, out nameW, out nameH);
                Debug.Log(string.Format("name size: x={0} y={1}", nameW, nameH));
            }
            // Columns are the screen width divided by the widest button, rounded down; rows are
            // the item count divided by columns, rounded up. A 1280 width with 150-wide names
            // gives 8 columns, and 20 names then need 3 rows.
            int x = Mathf.FloorToInt(Screen.width / nameW);
            int y = Mathf.CeilToInt((float)unitNames.Length / x);
            int idx = GUI.SelectionGrid(new Rect(0, 0, Screen.width, y * nameH), index, unitNames, x, skin.button);
            if (idx != index)
            {
                // index starts at -1, so the first pick has nothing to deselect.
                if (index >= 0)
                {
                    items[index].Deselect();

                }
                index = idx;

                unitActions = items[idx].Select();

                // The action grid is remeasured for every newly picked item, because its button
                // sizes depend on that item's names.
                CalculateSize(unitActions, out animW, out animH);
                var sb = new StringBuilder();
                foreach (var act in unitActions)
                    sb.AppendLine(act);
                Debug.Log(sb.ToString());
            }

            if (unitActions == null)
                return;

            x = Mathf.FloorToInt(Screen.width / animW);
            y = Mathf.CeilToInt((float)unitActions.Count() / x);
            // Passing -1 as the selection means no button stays highlighted, and clicking the same
            // action again replays it.
            idx = GUI.SelectionGrid(new Rect(0, Screen.height - y * animH, Screen.width, y * animH), -1, unitActions, x, skin.button);
            if (idx >= 0 && idx < unitActions.Length)
            {
                items[index].Select(idx);
            }
        }

        void CalculateSize(IEnumerable<string> list, out float width, out float height)
        {
            // size is a deferred query that is evaluated once for each Max; an empty list makes
            // Max throw InvalidOperationException.
            var size = list.Select(m => skin.button.CalcSize(new GUIContent(m)));
            width = size.Max(m => m.x);
            height = size.Max(m => m.y);
        }
    }

    public class UnitAudio : ITestItem
    {

        string[] unitActions;
        GameObject prefab;
        GameObject curUnit;
        IEnumerable<UnitSpineAnimScriptObject> anims;
        public UnitAudio(GameObject prefab)
        {
            this.prefab = prefab;
        }

        public string Name
        {
            get
            {
                return prefab.name;
            }
        }

        public void Deselect()
        {
            if (curUnit)
            {
                // Only anims is cleared; unitActions stays cached, but Select rebuilds both
                // because curUnit is then destroyed.
                anims = null;
                GameObject.Destroy(curUnit);
            }
        }

        public string[] Select()
        {
            if (curUnit)
                return unitActions;

            // The unit is placed at the origin, and its behavior-tree message center and AI are
            // disabled, so only chosen actions play.
            curUnit = GameObject.Instantiate(prefab);
            curUnit.transform.position = Vector3.zero;
            var amc = curUnit.GetComponentInChildren<UnitBehaviorTreeMsgCenter>();
            if (amc)
            {
                amc.enabled = false;
                amc.EnableAIController(false);
            }

            var mc = curUnit.GetComponentInChildren<UnitActionMgr>();
            if (mc)
            {
                // Shared animations come first, followed by each category's animations, with
                // duplicates removed. The names come from the UnityEngine.Object name, so the
                // grid's order matches anims.
                anims = mc.ListAnimsShared.Union(mc.AllActionCategories.SelectMany(m => m.ListAnims)).Distinct();
                unitActions = anims.Select(m => ((UnityEngine.Object)m).name).ToArray();
            }

            var rc = curUnit.GetComponentInChildren<UnitController>();
            if (rc)
            {
                // Faces the unit down so every preview uses the same orientation.
                rc.Orientation = UnitOrientation.DOWN;
            }
            return unitActions;
        }


        public void Select(int idx)
        {
            // ElementAt reevaluates the deferred query, so idx maps to the same order that
            // produced unitActions.
            var act = anims.ElementAt(idx);


            var mc = curUnit.GetComponentInChildren<UnitActionMgr>();
            if (mc)
            {
                // Plays the chosen animation's Key through the active action category, facing
                // down.
                mc.ActiveActionCategory.DoAction(act.Key, SeldaVan.UnitOrientation.DOWN);
            }
        }
    }

}
