/*
 * Builds and runs a small item shop panel. Start picks the stock: it queries the database for
 * priced items among those the player has acquired, draws up to six weighted-random prefabs and
 * stores hidden copies priced from the database. Initialize then makes one toggle tile per copy
 * and turns off player input. Move events step focus through the tiles with a short lock. Submit
 * runs CoGrantItem, which checks stock and coins, adds or tops up the player's item, sends an icon
 * flying to the inventory and pays. Cancel restores input and hides the panel. AddPredefinedItems
 * works only if called before Start copies preItems.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Mivador;
using ProceduralDungeon;
using SCBUI;
using SCBUtility;
using NorviLor;
using UnityEngine;
using UnityEngine.UI;
using UnitSpawn;
using MoonSharp.Interpreter;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Linq;
using System.Data.Common;
using System.Text;
using SeldaVan;

// A set of items for sales, not a set of PlayerAbility.ItemData. The Setup of MiniShopItem depends on the items.
public class UIItemShopSelector : MonoBehaviour, IMoveHandler, UnityEngine.EventSystems.ISubmitHandler, UnityEngine.EventSystems.ICancelHandler {
    /// <summary>
    /// The prefab must carry MiniShopItem and Toggle components, because Initialize and the
    /// purchase code read both.
    /// </summary>
    public GameObject ItemIconPrefab;
    public List<Toggle> ItemPanels = new List<Toggle>();
    public RectTransform itemListRect;

    /// <summary>
    /// Set by CoCancel and cleared again in OnEnable; while it is true, move, submit and cancel
    /// requests do nothing.
    /// </summary>
    private bool finished = false;

    [SerializeField]
    private AK.Wwise.Event naviSound = new AK.Wwise.Event();
    [SerializeField]
    private AK.Wwise.Event confirmSound = new AK.Wwise.Event();
    [SerializeField]
    private AK.Wwise.Event cancelSound = new AK.Wwise.Event();

    public UnityEvent OnCancel;

    private ScrollRect scrollRect;
    private ToggleGroup toggleGroup;
    /// <summary>
    /// Stays at -1 until a toggle turns on. It indexes BaseItems and ItemPanels together, which
    /// have the same order.
    /// </summary>
    private int selectedIndex = -1;
    private Vector3 moveTarget; // move to destination
    private Vector3 startPosition;
    private bool moveList = false; // start moving
    private float moveDuration = 0.2f; // interval between steps
    private float moveElapsedTime = 0; // time used for the move
    private bool lockMove; // lock the move to prevent spamming
    private float lockTime = 0.2f; // the move will be unlocked in this time 
    private float lockElapsedTime = 0; // time elapsed before unlocking
    private UnitController playerUC;
    private ItemSwitchAndConsume itemSwitch;

    /// <summary>
    /// Items forced into the candidate pool through AddPredefinedItems.
    /// </summary>
    private List<ItemBase> preItems = new List<ItemBase>();
	// List with the original items
    private List<ItemBase> BaseItems = new List<ItemBase>();

    IEnumerator Start() {
		var preItemsFinal = preItems.ToList(); // Make a final list of preitems
        var list0 = new List<string>();
        var list1 = new List<string>();
        var sb = new StringBuilder();
        // Builds a list of quoted ids joined by commas; the trailing '' in the query absorbs the
        // last comma. Example: ids 3 and 7 give '3','7',''.
        foreach (long item in PlayerAbility.AquiredItemList.Select(m => m.Id).Distinct()) {
			sb.Append($"'{item}',"); 
        }
        string sql = $"select i.prefab, i.limited from item as i where " +
            $"i.price > 0 and i.id in ({sb}'')";
        // With no active DbUtil the read is skipped and both lists stay empty.
        DbUtil.active?.Read(sql,
            (DbDataReader reader) => {
                var key = reader.GetString(0); // Prefab path from DB
                var limited = reader.GetInt64(1); // Purchase limit count

                // Items with a limit of 0 go to list0 and all others to list1; the split decides
                // how the six slots below are shared.
                if (limited == 0) {
                    list0.Add(key);
                }
                else {
                    list1.Add(key);
                }
            });

        List<string> items;
		// Pre items are in the list of items available
        if (preItemsFinal.Count > 0) {
            // When there are predefined items, every database candidate joins the pool without
            // sampling.
            items = list0.Union(list1).ToList(); // list1 may be empty
        }
        else {
			// There are no pre items, add 6 items
            int requirednumber = Random.Range(3, 5); // requried item for dungeon
            var items1 = list1.TakeRandom(requirednumber);
            items = list0.TakeRandom(6 - requirednumber).Union(items1).ToList();
            if (items.Count < 6) {
                items.AddRange(list0.Union(list1).Except(items).TakeRandom(6 - items.Count));
            }
        }

        foreach (var p in items) {
            // Prefabs load from Resources under Item/; a missing path is skipped without notice.
            var prefab = Resources.Load<ItemBase>("Item/" + p);
            if (prefab) {
                preItemsFinal.Add(prefab);
            }
        }
        // Distinct drops an item that is both predefined and chosen from the database; each
        // remaining item is paired with its shop weight for the six-item weighted draw.
        var probs = preItemsFinal
            .Distinct()
            .Select(m => new KeyValuePair<ItemBase, float>(m, ShopUtil.GetProbability(m.name)));

        foreach (var p in ShopUtil.TakeRandom(probs, 6)) {
            // Works on a clone, so the price and quantity changes below leave the prefab asset
            // alone.
            var item = Instantiate(p);
            sql = $"select price, quantity, prob_decrease from item where " +
                $"prefab = '{Path.GetFileNameWithoutExtension(p.name).Replace("'", "''")}'";
            DbUtil.active?.Read(sql,
                (DbDataReader reader) => {
                    // Example: a base price of 100 with a multiplier of 1.5 gives 150 after
                    // rounding.
                    item.price = Mathf.RoundToInt(reader.GetInt64(0) * Route.PriceMultiplier);
                    var quat = reader.GetInt64(1);
                    // Quantity is overwritten only when it is positive; otherwise the clone keeps
                    // the value it already had.
                    if (quat > 0) {
                        item.Quatity = (int)quat;
                    }
                    var prob = reader.GetDouble(2);
                    // A positive prob_decrease lowers this prefab's weight in later shop draws.
                    if (prob > Mathf.Epsilon) {
                        ShopUtil.DecreaseProbability(p.name, (float)prob);
                    }
                });
            yield return new WaitForEndOfFrame();
            // The clone is hidden and kept only as data for its tile; its place in BaseItems sets
            // the tile order.
            item.gameObject.SetActive(false);
            BaseItems.Add(item);
        }

        Initialize();
    }

    void OnEnable() {
        // Lets a panel that was hidden by CoCancel take input again when it is shown again.
        finished = false;
    }

    private void LateUpdate() {
        // After a move, lockMove stays set until more than lockTime (0.2 s) has passed, which
        // allows about one step per 0.2 s.
        if (lockElapsedTime > lockTime) {
            lockElapsedTime = 0;
            lockMove = false;
        }
        else if (lockMove) {
            lockElapsedTime += Time.deltaTime;
        }

        if (moveList) {
            if (!itemListRect.localPosition.Equals(moveTarget)) {
                var originPos = itemListRect.localPosition;
                moveElapsedTime += Time.deltaTime;
                itemListRect.localPosition = Vector3.Lerp(startPosition, moveTarget,
                    moveElapsedTime / moveDuration);

                if (originPos.Equals(itemListRect.localPosition)) {
                    moveElapsedTime = 0;
                    moveList = false;
                    moveTarget = itemListRect.localPosition;
                }
            }
            else {
                moveElapsedTime = 0;
                moveList = false;
            }
        }
        // Calls the player's ItemSwitchAndConsume.Switch every frame while this component is
        // active.
        if (itemSwitch) {
            itemSwitch.Switch();
        }
    }

    void Initialize() {
        var player = UnitMgr.shared.GetUnit(GameNetWorkMgr.shared.ClientIndex);
        playerUC = player.GetComponent<UnitController>();
        itemSwitch = player.GetComponent<ItemSwitchAndConsume>();
        PlayerWallet wallet = player.GetComponent<PlayerWallet>();
        // Cleared so that panel indexes match BaseItems indexes exactly.
        ItemPanels.Clear();
        scrollRect = GetComponentInChildren<ScrollRect>();
        toggleGroup = scrollRect.content.GetComponent<ToggleGroup>();
        int index = 0;
        foreach (ItemBase item in BaseItems) {
            var icon = GameObject.Instantiate(ItemIconPrefab);
            icon.transform.SetParent(scrollRect.content);
            icon.transform.localScale = Vector3.one;
            var shopItem = icon.GetComponent<MiniShopItem>();
            shopItem.Setup(item, wallet);
            shopItem.SetIconAsNativeSize();
            // Copies the index for this loop pass so that each listener keeps its own value rather
            // than the final counter.
            var tempIndex = index++;
            var toggle = icon.GetComponent<Toggle>();
            toggle.onValueChanged.AddListener((isOn) => {
                if (isOn) {
                    SelectIndex(tempIndex);
                    // Gives selection back to this object so it keeps receiving the move, submit
                    // and cancel events.
                    EventSystem.current.SetSelectedGameObject(this.gameObject);
                }
            });

            icon.SetActive(true);
            ItemPanels.Add(toggle);
        }

        // Player input stays off while the shop is open; CoCancel turns it back on.
        UnitUtility.EnableInput(false, "ItemShop");
        UnitUtility.EnablePlayer(false);
        if (ItemPanels.Count > 0) {
            // Turning on the first toggle fires its listener, which selects index 0 and focuses
            // it.
            ItemPanels[0].isOn = true;
        }

        EventSystem.current.SetSelectedGameObject(gameObject);
    }

    public void AddPredefinedItems(IEnumerable<ItemBase> list) {
        preItems.AddRange(list);
    }

    void SelectIndex(int index) {
        // Returns early so the same index does not refocus the scroll view.
        if (selectedIndex == index) {
            return;
        }

        selectedIndex = index;

        SCBUI.UIHelper.FocusContent(scrollRect, index);
    }

    /// <summary>
    /// Matches by ItemDescriptionTitle rather than by reference and returns the first inventory
    /// item that matches, or null. In the editor, a blank title is logged as an error first.
    /// </summary>
    ItemBase FindPlayerItem(ItemBase item) {
        string title = item.ItemDescriptionTitle;
        if (Application.isEditor && string.IsNullOrWhiteSpace(title)) {
            Debug.LogError(item.name + " is missing item desc title!");
        }
        foreach (ItemBase itemInInventory in playerUC.Items.AllItems) {
            if (itemInInventory.ItemDescriptionTitle.Equals(title)) {
                return itemInInventory;
            }
        }
        return null;
    }

    MiniShopItem FindMiniShopItem(ItemBase item) {
        for (int i = 0; i < BaseItems.Count; i++) {
            // Index i in BaseItems matches tile i in ItemPanels.
            if (BaseItems[i] != null && BaseItems[i].ItemDescriptionTitle == item.ItemDescriptionTitle) {
                return ItemPanels[i].GetComponent<MiniShopItem>();
            }
        }
        return null;
    }

    IEnumerator CoCancel() {
        // Set before the frame wait so that any input arriving during it is ignored.
        finished = true;
        yield return null;
        cancelSound.Post(playerUC.gameObject);
        OnCancel.Invoke();

        UnitUtility.EnableInput(true, "Dialog");
        UnitUtility.EnablePlayer(true);
        gameObject.SetActive(false);
        EventSystem.current.SetSelectedGameObject(null);
    }

    /// <summary>
    /// A purchase first stops if stock is 0 or the player cannot afford it. Stock is lowered before
    /// the inventory check. An owned item is topped up and a new one is cloned and picked up. Then
    /// the icon flies to the inventory, the price is paid and every tile is refreshed.
    /// </summary>
    IEnumerator CoGrantItem() {
        var shopItem = BaseItems[selectedIndex];
        if (shopItem.Quatity != null && shopItem.Quatity == 0) {
            yield break;
        }
        var player = playerUC.gameObject.GetComponent<PlayerWallet>();
        if (!player.Afford(shopItem.price, PlayerWallet.Currency.Coin)) {
            yield break;
        }

        if (shopItem.Quatity != null) {
            shopItem.Quatity -= 1;
        }

        ItemBase playerItem = FindPlayerItem(shopItem);
        if (playerItem != null) {
            // Unless IgnoreMaxCount is set, a stack already at ItemCountOrg stops the purchase
            // here.
            if (!ItemBase.IgnoreMaxCount && playerItem.Count == playerItem.ItemCountOrg) {
                yield break; // full already
            }

            var count = playerItem.Count + playerItem.amountPerBuy;
            // Example: Count 2, amountPerBuy 3 and ItemCountOrg 4 give min(5, 4) = 4.
            playerItem.Count = ItemBase.IgnoreMaxCount ? Mathf.Max(count, 0) : Mathf.Min(count, playerItem.ItemCountOrg);
        }
        else {
            ItemBase newItem = GameObject.Instantiate(shopItem.gameObject).GetComponent<ItemBase>();
            newItem.Count = newItem.amountPerBuy;
            newItem.TriggerUnitController = playerUC;
            // The current item is read before OnPickUp so that its tile can be refreshed after the
            // new item is added.
            var oldItem = playerUC.Items.CurItem() as ItemBase;
            newItem.OnPickUp();

            if (oldItem != null) {
                var oldItemUI = FindMiniShopItem(oldItem);
                if (oldItemUI) {
                    oldItemUI.UpdatePriceAndCount();
                }
            }
        }
        int atIndex = -1;
        // Looks through the first four inventory slots for the same ItemID; if none has it, the
        // icon flies to the current slot.
        for (int i = 0; i < 4; i++) {
            if (playerUC.Items.ItemList[i] != null && playerUC.Items.ItemList[i].ItemID == shopItem.ItemID) {
                atIndex = i;
                break;
            }
        }
        if (atIndex >= 0) {
            FlyToInventory(atIndex);
        }
        else {
            FlyToInventory(playerUC.Items.CurItemIndex);
        }

        player.Pay(shopItem.price, PlayerWallet.Currency.Coin);
        confirmSound.Post(playerUC.gameObject);


        foreach (var m in ItemPanels.Select(m => m.GetComponent<MiniShopItem>())) {
            m.UpdatePriceAndCount();
        }
        yield return null;
    }

    private void FlyToInventory(int index) {
        // Always animates the icon of the selected tile, whatever slot index is passed in.
        var item = ItemPanels[selectedIndex].GetComponent<MiniShopItem>();
        if (item) {
            Image img = item.CloneIcon();
            RectTransform root = GetComponent<RectTransform>();
            var playerUI = UnityEngine.Object.FindObjectOfType<PlayerHPTest>().GetComponentInChildren<UIPanelItemIconCoverFlow>();
            Vector2 screenStart;
            if (playerUI && playerUI.GetScreenPosition(index, out screenStart)) {
                Vector3 worldEnd;
                // A null camera treats the canvas as screen-space overlay when mapping the slot's
                // screen point into this panel.
                if (RectTransformUtility.ScreenPointToWorldPointInRectangle(root, screenStart, null, out worldEnd)) {
                    var startPos = img.transform.position;
                    // The raised midpoint, 60% of the way and 200 units up, is used as both
                    // control points, so the icon arcs upward over 0.5 s before its clone is
                    // destroyed.
                    var midPos = Vector3.Lerp(startPos, worldEnd, 0.6f) + Vector3.up * 200;
                    var path = new[] {
                                    startPos, midPos, midPos, worldEnd
                                };
                    var spline = new LTBezierPath(path);
                    LTDescr tween = LeanTween.value(0.0f, 1.0f, 0.5f);
                    tween.setOnUpdate((float p) => { img.transform.position = spline.point(p); });
                    tween.setOnComplete(() => { Destroy(img.gameObject); });
                    tween.setEaseOutQuad();
                }
            }
        }
    }

    public void OnMove(UnityEngine.EventSystems.AxisEventData eventData) {
        // Ignores navigation after cancel and during the move lock.
        if (finished || lockMove) {
            return;
        }

        // Only up and down change focus; any other direction still uses up the event and sets the
        // lock.
        switch (eventData.moveDir) {
            case UnityEngine.EventSystems.MoveDirection.Up:
                SCBUI.UIHelper.FocusPrevOrNext(toggleGroup, -1);
                break;
            case UnityEngine.EventSystems.MoveDirection.Down:
                SCBUI.UIHelper.FocusPrevOrNext(toggleGroup, 1);
                break;
        }

        eventData.Use();
        lockMove = true;

        naviSound.Post(playerUC.gameObject);
    }

    public void OnSubmit(UnityEngine.EventSystems.BaseEventData eventData) {
        Submit();
        eventData.Use();
    }

    void ICancelHandler.OnCancel(BaseEventData eventData) {
        Cancel();
        eventData.Use();
    }

    public void Submit() {
        if (finished) {
            return;
        }

        // Only finished guards this; the coroutine itself does the stock, funds and capacity
        // checks.
        StartCoroutine(CoGrantItem());
    }

    public void Cancel() {
        if (finished) {
            return;
        }
        StartCoroutine(CoCancel());
    }

}
