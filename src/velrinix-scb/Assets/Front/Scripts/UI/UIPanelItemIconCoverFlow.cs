/*
 * Shows a unit's item slots as a cover flow, driven by messages from MessageCenter, where it
 * registers itself in OnInit. The init message builds or refreshes one ItemCoverFlow per slot in
 * every grid; the focus, insert, remove, move and empty-use messages then update those icons. Each
 * frame the first child of this object is shown when no joystick is in use and the later children
 * when one is, and cooldown fill is copied from the manager's item list into the icons. Each focus
 * request raises OnItemSelected with the focused ItemBase or null.
 */
using SCB;
using SCBUI;
using SCBInput;
using NorviLor;
using UnityEngine;
using UnityEngine.UI;
using Mivador;
using System;
using System.Linq;

public class UIPanelItemIconCoverFlow : UIPanelImageCoverFlow
{
    public GameObject PrefabCDMask;

    /// <summary>
    /// Scale given to the focused icon; every other icon uses 1.
    /// </summary>
    [SerializeField]
    private float currentItemScale = 1f;

    [SerializeField]
    private Text AmountPrefab;

    /// <summary>
    /// Set once the slots are built. CheckItems clears it when a grid does not hold exactly four
    /// children, which forces a rebuild.
    /// </summary>
    private bool initialized;

    /// <summary>
    /// Item manager; slot i reads ItemList[i], and CurItemIndex gives the starting focus.
    /// </summary>
    private SeldaVan.UnitItemMgr _uwm;

    /// <summary>
    /// Raised on each focus request, with null when the slot is empty or out of range.
    /// </summary>
    public event Action<ItemBase> OnItemSelected;

    /// <summary>
    /// Registering lets the OnMessage handlers below receive messages; OnDestroy unregisters.
    /// </summary>
    protected override void OnInit()
    {
        if (this.initialized)
        {
            return;
        }
        Share<MessageCenter>.shared.Register(this, true);
    }

    private void OnDestroy()
    {
        Share<MessageCenter>.shared.UnRegister(this, false);
    }

    private void Update()
    {
        this.UpdateLayouts();
        if (this._uwm == null)
        {
            return;
        }
        // Fill is 0 for a ready item and 1 - Percent otherwise; for example, Percent 0.25 gives
        // 0.75. Slot i in every grid reads ItemList[i].
        foreach (GridLayoutGroup grid in this.Grids)
        {
            for (int i = 0; i < grid.transform.childCount; i++)
            {
                Transform child = grid.transform.GetChild(i);
                if (this._uwm.ItemList[i] != null)
                {
                    IItem item = this._uwm.ItemList[i];
                    ItemCoverFlow cover = child.GetComponent<ItemCoverFlow>();
                    if ((bool)cover)
                    {
                        cover.SetFillAmount(item.IsReady ? 0f : (1f - item.Percent));
                    }
                }
            }
        }
    }

    private void UpdateLayouts()
    {
        // With one child or none there is nothing to switch between.
        if (base.transform.childCount <= 1)
        {
            return;
        }
        bool joystickInUse = Singleton<InputMgr>.shared.JoystickInUse;
        for (int i = 0; i < base.transform.childCount; i++)
        {
            GameObject go = base.transform.GetChild(i).gameObject;
            if (i == 0)
            {
                go.SetActive(!joystickInUse);
            }
            else
            {
                go.SetActive(joystickInUse);
            }
        }
    }

    /// <summary>
    /// Reads the second grid when a joystick is in use and the first otherwise. Returns false with
    /// a zero position when that slot has no ItemCoverFlow.
    /// </summary>
    public bool GetScreenPosition(int index, out Vector2 position)
    {
        position = Vector2.zero;
        int groupIndex = Singleton<InputMgr>.shared.JoystickInUse ? 1 : 0;
        ItemCoverFlow icon = this.Grids.ElementAt(groupIndex).transform.GetChild(index).GetComponent<ItemCoverFlow>();
        if ((bool)icon)
        {
            position = icon.GetIconPositionInScreen();
            return true;
        }
        return false;
    }

    [OnMessage("SYSTEM_PLAYER_INIT_ITEM")]
    private void OnMsg0(object w, object l)
    {
        // Any exception, such as a payload of the wrong type, is swallowed; steps done before the
        // throw stay in effect.
        try
        {
            this._uwm = (w as SeldaVan.UnitItemMgr);
            this.InitItems(this._uwm);
            // InitItems may already have focused this index; calling again restarts the scroll and
            // raises OnItemSelected a second time.
            this.SetFocusIndex(this._uwm.CurItemIndex);
        }
        catch
        {
        }
    }

    [OnMessage("SYSTEM_PLAYER_SET_ITEM_INDEX")]
    private void OnMsg1(object w, object l)
    {
        try
        {
            // The payload must be a boxed int; anything else throws and the message is ignored.
            int idx = (int)w;
            this.SetFocusIndex(idx);
        }
        catch
        {
        }
    }

    [OnMessage("SYSTEM_PLAYER_INSERT_ITEM")]
    private void OnMsgInsert(object w, object index)
    {
        try
        {
            // An existing slot at index is set up in place; otherwise a new one is instantiated. A
            // non-int index throws and is swallowed.
            if (w is ItemBase itemBase)
            {
                this.CreateIcon(itemBase, (int)index);
                this.UpdateImageAlpha();
            }
        }
        catch
        {
        }
    }

    [OnMessage("SYSTEM_PLAYER_REMOVE_ITEM")]
    private void OnMsg3(object w, object l)
    {
        try
        {
            // Clears the icon in each grid but keeps the slot object, so the other slots keep
            // their indices.
            int idx = (int)w;
            foreach (GridLayoutGroup item in base.Grids)
            {
                if (idx >= 0 && idx < item.transform.childCount)
                {
                    ItemCoverFlow cov = item.transform.GetChild(idx).GetComponent<ItemCoverFlow>();
                    if ((bool)cov)
                    {
                        cov.Clear(idx);
                    }
                }
            }
        }
        catch
        {
        }
    }

    [OnMessage("SYSTEM_PLAYER_MOVE_ITEM")]
    private void OnSwitchItemPosition(object preIdx, object newIdx)
    {
        // Swaps only when both payloads are ints in range for that grid. The restyle runs either
        // way, and focus styling stays on the same position.
        if (preIdx is int pre && newIdx is int @new)
        {
            foreach (GridLayoutGroup grid in base.Grids)
            {
                if (pre >= 0 && pre < grid.transform.childCount && @new >= 0 && @new < grid.transform.childCount)
                {
                    Transform preObj = grid.transform.GetChild(pre);
                    Transform newObj = grid.transform.GetChild(@new);
                    preObj.SetSiblingIndex(@new);
                    newObj.SetSiblingIndex(pre);
                }
            }
        }
        this.UpdateImageAlpha();
    }

    [OnMessage("SYSTEM_PLAYER_USE_EMPTY_ITEM")]
    private void OnUsingEmptyItem(object w, object l)
    {
        try
        {
            int idx = (int)w;
            foreach (GridLayoutGroup item in base.Grids)
            {
                if (idx >= 0 && idx < item.transform.childCount)
                {
                    ItemCoverFlow icon = item.transform.GetChild(idx).GetComponent<ItemCoverFlow>();
                    if ((bool)icon)
                    {
                        icon.FlashCoverFlow();
                    }
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// The first call builds one slot per list entry, an icon or an empty one, and stores mgr.
    /// Later calls, while each grid still holds four children, reuse the slots and set them up
    /// again from the list. Only the build path stores mgr.
    /// </summary>
    public void InitItems(SeldaVan.UnitItemMgr mgr)
    {
        // Runs first so that a grid with the wrong child count is emptied and the build path below
        // is taken.
        this.CheckItems();
        if (this.initialized)
        {
            this.ClearItems(mgr.ItemList);
        }
        else
        {
            for (int i = 0; i < mgr.ItemList.Count; i++)
            {
                if (mgr.ItemList[i] is ItemBase item)
                {
                    this.CreateIcon(item, i);
                }
                else
                {
                    this.CreateEmpty(i);
                }
            }
            this._uwm = mgr;
            this.initialized = true;
        }
        if (mgr.CurItemIndex >= 0)
        {
            this.SetFocusIndex(mgr.CurItemIndex);
        }
    }

    /// <summary>
    /// Each grid must hold exactly four slots, one per joystickAngles entry. DestroyImmediate makes
    /// childCount drop inside the while loop.
    /// </summary>
    private void CheckItems()
    {
        foreach (GridLayoutGroup grid in base.Grids)
        {
            if (grid.transform.childCount != 4)
            {
                while (grid.transform.childCount != 0)
                {
                    UnityEngine.Object.DestroyImmediate(grid.transform.GetChild(0).gameObject);
                }
                this.initialized = false;
            }
        }
    }

    /// <summary>
    /// Each slot is cleared, then set up again when the list holds an item at that index.
    /// </summary>
    private void ClearItems(System.Collections.Generic.IList<IItem> list)
    {
        foreach (GridLayoutGroup grid in base.Grids)
        {
            for (int i = 0; i < grid.transform.childCount; i++)
            {
                ItemCoverFlow cov = grid.transform.GetChild(i).GetComponent<ItemCoverFlow>();
                if ((bool)cov)
                {
                    cov.Clear(i);
                    if (list[i] != null)
                    {
                        cov.Setup(list[i] as ItemBase, i);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reuses the slot at index when there is one; otherwise instantiates a new slot at the end.
    /// </summary>
    private void CreateIcon(ItemBase item, int index = -1)
    {
        foreach (GridLayoutGroup grid in base.Grids)
        {
            ItemCoverFlow icon;
            if (index >= 0 && index < grid.transform.childCount)
            {
                icon = grid.transform.GetChild(index).GetComponent<ItemCoverFlow>();
            }
            else
            {
                icon = this.Create(grid, index);
            }
            if ((bool)icon)
            {
                icon.Setup(item, index);
            }
        }
    }

    /// <summary>
    /// Instantiates a slot, moves it to index and shows it cleared.
    /// </summary>
    private void CreateEmpty(int index)
    {
        foreach (GridLayoutGroup grid in base.Grids)
        {
            ItemCoverFlow empty = this.Create(grid, index);
            if (index >= 0)
            {
                empty.transform.SetSiblingIndex(index);
                empty.Clear(index);
            }
        }
    }

    /// <summary>
    /// Loads the slot prefab from Resources on each call. A grid with constraintCount above 1 gets
    /// the joystick layout: tooltip hidden, background rotated by this slot's angle, and the icon
    /// tilted -45 degrees about Z. For example, slot 2 gets 180.
    /// </summary>
    private ItemCoverFlow Create(GridLayoutGroup g, int index)
    {
        ItemCoverFlow icon = UnityEngine.Object.Instantiate(Resources.Load<ItemCoverFlow>("UI/ItemIconCoverFlow"), g.transform);
        icon.transform.localPosition = Vector3.zero;
        if (g.constraintCount > 1)
        {
            icon.ShowTooltip(false);
            icon.RotateBackground(joystickAngles[index]);
            icon.transform.localRotation = Quaternion.AngleAxis(-45f, Vector3.forward);
        }
        return icon;
    }

    /// <summary>
    /// The base ignores an out-of-range index, but the event below still fires, with null.
    /// </summary>
    public override void SetFocusIndex(int index)
    {
        base.SetFocusIndex(index);
        ItemBase item = null;
        if (index >= 0 && this._uwm != null && index < this._uwm.ItemList.Count && this._uwm.ItemList[index] is ItemBase itemBase)
        {
            item = itemBase;
        }
        this.OnItemSelected?.Invoke(item);
    }

    /// <summary>
    /// Unlike the base, this styles every slot that has an ItemCoverFlow, empty ones included;
    /// Toggle takes the focused flag, alpha and scale.
    /// </summary>
    protected override void UpdateImageAlpha()
    {
        foreach (GridLayoutGroup grid in base.Grids)
        {
            for (int i = 0; i < grid.transform.childCount; i++)
            {
                ItemCoverFlow cov = grid.transform.GetChild(i).GetComponent<ItemCoverFlow>();
                if ((bool)cov)
                {
                    int val = Mathf.Abs(i - this._lastIndex);
                    float alpha = this.GetImageAlpha(val);
                    float scale = this.GetImageScale(val);
                    cov.Toggle(val == 0, alpha, scale);
                }
            }
        }
    }

    /// <summary>
    /// Uses at most the first two entries: distance 0 gets ListAlphaIndex[0] and any other distance
    /// gets [1]. With a single entry, every slot gets [0].
    /// </summary>
    protected override float GetImageAlpha(int offset)
    {
        int maxIdx = Mathf.Min(1, this.ListAlphaIndex.Count - 1);
        int i = Mathf.Clamp(offset, 0, maxIdx);
        return this.ListAlphaIndex[i];
    }

    protected override float GetImageScale(int offset)
    {
        if (offset != 0)
        {
            return 1f;
        }
        return this.currentItemScale;
    }

    /// <summary>
    /// Background rotation per slot in the joystick layout, indexed by slot number 0 to 3.
    /// </summary>
    private static int[] joystickAngles = new int[4]
    {
        90,
        0,
        180,
        -90
    };
}
