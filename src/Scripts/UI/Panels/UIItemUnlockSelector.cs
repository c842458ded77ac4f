/*
 * Runs a modal panel where the player spends relics to unlock items or upgrade them, switching
 * between an unlock list and an upgrade list. Start disables player input and waits for the
 * caller-supplied coroutines that fill UnlockOptions and UpgradeOptions. It then builds one icon
 * per option and one category toggle per list, and selects the first category. SelectCategory
 * rebinds the SelectItem, UpdateInfo and GrantItem delegates to the active list, so OnMove and
 * OnSubmit act on whichever list is shown. LateUpdate animates list scrolling and expires the
 * short lock that throttles repeated moves, and cancelling restores input and destroys the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class UIItemUnlockSelector : MonoBehaviour, IMoveHandler, ISubmitHandler, ICancelHandler
{
    /// <summary>
    /// Seconds a list scroll takes; LateUpdate divides elapsed time by this to get the Lerp factor.
    /// </summary>
    float moveDuration = 0.2f;
    /// <summary>
    /// Seconds after a move during which further OnMove events are ignored, so a held direction
    /// steps at most once per interval.
    /// </summary>
    float lockTime = 0.2f;
    public Text ItemTitle;
    public Text ItemCD;
    public Text Description;
    public Text Price;
    public GameObject pricePanel;

    bool finished;
    /// <summary>
    /// Filled by the coroutines in CoGetUnlockOptions and CoGetUpgradeOptions; icons are created in
    /// list order, so an option's index equals its icon's child index in ItemList or ParamList.
    /// </summary>
    public List<SeldaVan.ItemUnlockOption> UnlockOptions = new List<SeldaVan.ItemUnlockOption>();
    public List<SeldaVan.ItemUpgradeOption> UpgradeOptions = new List<SeldaVan.ItemUpgradeOption>();
    [SerializeField] AK.Wwise.Event cancelSound = new AK.Wwise.Event();
    public UnityEngine.Events.UnityEvent OnCancel;

    /// <summary>
    /// Kept per list, so switching categories returns to the row last selected in each.
    /// </summary>
    int selUnlockIndex;
    int selUpgradeIndex;

    VerticalLayoutGroup ItemList;
    VerticalLayoutGroup ParamList;

    Vector3 moveTarget, startPosition;
    bool moveList, lockMove;
    float moveElapsedTime, lockElapsedTime;

    SeldaVan.UnitController playerUC;
    /// <summary>
    /// Default labels that also serve as localization lookup keys; Start replaces them with
    /// localized text, which then names the category toggles and the confirm button.
    /// </summary>
    string unlockText = "解锁";
    string upgradeText = "升级";

    GameObject ItemIconPrefab;
    RectTransform itemListRect;

    [SerializeField] Text relicCount;
    [SerializeField] ToggleGroup toggleGroup;
    [SerializeField] Toggle sampleToggle;
    [SerializeField] ScrollRect unlockScrollRect;
    [SerializeField] ScrollRect upgradeScrollRect;
    [SerializeField] Text confirmText;

    int selectedCategory;
    /// <summary>
    /// Category toggles keyed by label; SelectCategory picks an entry by position and treats
    /// position 0 as the unlock list.
    /// </summary>
    Dictionary<string, Toggle> categoryMap;

    /// <summary>
    /// Must be assigned before the first frame, because Start runs them to fill the option lists
    /// before building anything.
    /// </summary>
    public IEnumerator CoGetUnlockOptions;
    public IEnumerator CoGetUpgradeOptions;

    /// <summary>
    /// Clones the sample toggle into the toggle group and records it under its label. Labels must
    /// differ, since Dictionary.Add rejects a repeated key. Callers attach the listener that shows
    /// their own list.
    /// </summary>
    Toggle AddCategory(string group)
    {
        var element = Instantiate(sampleToggle);
        var text = element.GetComponentInChildren<Text>();
        if (text)
        {
            text.text = group;
        }
        element.onValueChanged.AddListener(delegate (bool isOn)
        {
        });
        element.name = group;
        element.group = toggleGroup;
        element.gameObject.SetActive(true);
        element.transform.SetParent(toggleGroup.transform);
        element.transform.localScale = Vector3.one;
        categoryMap.Add(group, element);
        return element;
    }

    /// <summary>
    /// The category listener shows the unlock list only while its toggle is on.
    /// </summary>
    void AddUnlockGroup()
    {
        var category = AddCategory(unlockText);

        foreach (var item in UnlockOptions)
        {
            var go = Instantiate(ItemIconPrefab);
            go.transform.SetParent(ItemList.transform);
            go.transform.localScale = Vector3.one;

            var toolTip = go.GetComponent<UIItemIconPanelToolTip>();
            toolTip.DisableAmount();
            toolTip.UpdateIcon(item.Icon);
        }

        category.onValueChanged.AddListener(delegate (bool isOn)
        {
            ItemList.gameObject.SetActive(isOn);
        });
    }

    void AddUpgradeGroup()
    {
        var category = AddCategory(upgradeText);

        foreach (var item in UpgradeOptions)
        {
            CreateUpgradeItem(item);
        }

        category.onValueChanged.AddListener(delegate (bool isOn)
        {
            ParamList.gameObject.SetActive(isOn);
        });
    }

    /// <summary>
    /// Appends one icon to ParamList; both the initial build and upgrades added after an unlock use
    /// it.
    /// </summary>
    void CreateUpgradeItem(SeldaVan.ItemUpgradeOption i)
    {
        var go = Instantiate(ItemIconPrefab);
        go.transform.SetParent(ParamList.transform);

        var panel = go.GetComponent<UIItemIconPanelToolTip>();
        panel.DisableAmount();
        panel.UpdateIcon(i.Icon);
    }

    // Start is called before the first frame update
    IEnumerator Start()
    {
        // Input stays disabled for the panel's lifetime; ICancelHandler.OnCancel turns it back on.
        SCBUtility.UnitUtility.EnableInput(false, "Dialog");
        SCBUtility.UnitUtility.EnablePlayer(false);

        var suffix = LocalizeUtil.Suffix;
        // Each label is looked up by its default text in the localization column for the current
        // suffix.
        unlockText = LocalizeUtil.GetLocalized("localization", suffix, "cn", unlockText);
        upgradeText = LocalizeUtil.GetLocalized("localization", suffix, "cn", upgradeText);
        categoryMap = new Dictionary<string, Toggle>();

        ItemIconPrefab = Resources.Load<GameObject>("UI/ItemIconPanel");

        ItemList = unlockScrollRect.content.GetComponent<VerticalLayoutGroup>();
        ParamList = upgradeScrollRect.content.GetComponent<VerticalLayoutGroup>();

        var player = GameObject.FindWithTag("Player");
        playerUC = player.GetComponent<SeldaVan.UnitController>();
        var playerWallet = player.GetComponent<PlayerWallet>();
        relicCount.text = playerWallet.Relics.ToString();

        // Waits until the caller's loading coroutine has finished. If that coroutine leaves the
        // list null, no unlock category is created.
        yield return StartCoroutine(CoGetUnlockOptions);

        if (UnlockOptions != null)
        {
            AddUnlockGroup();
        }

        yield return StartCoroutine(CoGetUpgradeOptions);

        if (UpgradeOptions != null)
        {
            AddUpgradeGroup();
        }

        // After layout, both lists are hidden. SelectCategory(0) then turns the first toggle on,
        // and the toggle group together with each category listener shows only the matching list.
        yield return new WaitForEndOfFrame();

        ItemList.gameObject.SetActive(false);
        ParamList.gameObject.SetActive(false);

        yield return new WaitForEndOfFrame();
        SelectCategory(0);
        // Selecting this object routes move, submit and cancel events to the handlers below.
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(gameObject);
    }

    private void LateUpdate()
    {
        // The lock clears on the first frame after more than lockTime seconds have accumulated
        // since the move.
        if (lockElapsedTime > lockTime)
        {
            lockElapsedTime = 0;
            lockMove = false;
        }
        else if (lockMove)
        {
            lockElapsedTime += Time.deltaTime;
        }

        // Lerp clamps its factor to 1, so after moveDuration the list reaches moveTarget; for
        // example, 0.1 s into a 0.2 s move it sits halfway. The move also ends if a frame leaves
        // the position unchanged, and moveTarget then snaps to where the list stopped.
        if (moveList)
        {
            if (!itemListRect.localPosition.Equals(moveTarget))
            {
                var val = itemListRect.localPosition;
                moveElapsedTime += Time.deltaTime;
                itemListRect.localPosition =
                    Vector3.Lerp(startPosition, moveTarget, moveElapsedTime / moveDuration);
                if (val.Equals(itemListRect.localPosition))
                {
                    moveElapsedTime = 0;
                    moveList = false;
                    moveTarget = itemListRect.localPosition;
                }
            }
            else
            {
                moveElapsedTime = 0;
                moveList = false;
                return;
            }
        }
    }

    public void OnMove(AxisEventData eventData)
    {
        // Moves are ignored after cancel and while the post-move lock runs.
        if (finished || lockMove)
        {
            return;
        }

        // Up and down step within the current list; left and right switch category.
        switch (eventData.moveDir)
        {
            case MoveDirection.Up:
                SelectItem(-1);
                break;
            case MoveDirection.Down:
                SelectItem(1);
                break;
            case MoveDirection.Left:
                SelectCategory(-1);
                break;
            case MoveDirection.Right:
                SelectCategory(1);
                break;
            default:
                break;
        }

        // The event is consumed and the lock started even for directions that match no case.
        eventData.Use();
        lockMove = true;
    }

    /// <summary>
    /// Bound by SelectCategory to the unlock or upgrade versions; they are null until Start calls
    /// SelectCategory.
    /// </summary>
    Action<int> SelectItem;
    Action<int> UpdateInfo;
    Action GrantItem;

    void SelectCategory(int delta)
    {
        // Clamping keeps the index on existing toggles, so pressing left on category 0 stays at 0.
        // Index 0 picks the unlock list, and any other index picks the upgrade list.
        selectedCategory = Mathf.Clamp(selectedCategory + delta, 0, categoryMap.Count - 1);
        if (selectedCategory == 0)
        {
            SelectItem = SelectUnlockItem;
            UpdateInfo = UpdateUnlockInfo;
            GrantItem = UnlockItem;
            itemListRect = unlockScrollRect.content;
            confirmText.text = unlockText;
        }
        else
        {
            SelectItem = SelectUpgradeItem;
            UpdateInfo = UpdateUpgradeInfo;
            GrantItem = UpgradeItem;
            itemListRect = upgradeScrollRect.content;
            confirmText.text = upgradeText;
        }

        // A delta of 0 reapplies the stored row of the new list, refreshing highlight and info
        // without scrolling.
        SelectItem(0);
        // Turning this toggle on fires its listener, which shows this list.
        categoryMap.ElementAt(selectedCategory).Value.isOn = true;
    }

    void SelectUnlockItem(int delta)
    {
        // An empty list leaves highlight and info unchanged.
        if (!UnlockOptions.Any())
        {
            return;
        }

        selUnlockIndex = Mathf.Clamp(selUnlockIndex + delta, 0, UnlockOptions.Count() - 1);

        int i = 0;
        // Toggles under the list are matched to options by position, so only the selected row is
        // on.
        foreach (var toggle in ItemList.GetComponentsInChildren<Toggle>())
        {
            toggle.isOn = i++ == selUnlockIndex;
        }
        UpdateInfo(selUnlockIndex);

        // Scrolls one row (212.7) when moving down past the third row, or when moving up while
        // more than three rows remain below. With 8 options, stepping down from 3 to 4 scrolls
        // +212.7, and stepping up from 4 to 3 scrolls -212.7 because 3 < 8 - 3.
        if (selUnlockIndex > 2 && delta > 0)
        {
            moveItemListContent(212.7f);
        }
        else if (selUnlockIndex < (UnlockOptions.Count() - 3) && delta < 0)
        {
            moveItemListContent(-212.7f);
        }
    }

    /// <summary>
    /// Title and description come from the item localization table keyed by Id. The cooldown line
    /// is blank when ItemBase.IgnoreCD is set.
    /// </summary>
    void UpdateUnlockInfo(int index)
    {
        var suffix = LocalizeUtil.Suffix;

        var opt = UnlockOptions.ElementAt(index);
        var playerWallet = playerUC.gameObject.GetComponent<PlayerWallet>();
        ItemTitle.text = LocalizeUtil.GetLocalized("item", "name_" + suffix, "id", opt.Id.ToString());
        Description.text = LocalizeUtil.GetLocalized("item", "desc_" + suffix, "id", opt.Id.ToString());
        ItemCD.text = NorviLor.ItemBase.IgnoreCD ? string.Empty :
          string.Format("{0}: {1}", LocalizeUtil.GetLocalized("localization", suffix, "cn", "冷却时间"), opt.Config.CDOrg);
        pricePanel.SetActive(true);
        // Unlocked options show a localized status instead of a price and gray their icon; the
        // icon is found by selUnlockIndex, which equals index in every call here.
        if (opt.Unlocked)
        {
            Price.text = LocalizeUtil.GetLocalized("localization", suffix, "cn", "已解锁");
            var toolTip = ItemList.transform.GetChild(selUnlockIndex).GetComponent<UIItemIconPanelToolTip>();
            if (toolTip)
            {
                toolTip.itemIcon.color = Color.gray;
            }
        }
        else
        {
            var cost = opt.Cost;
            // The price becomes a rich-text colour tag: an affordable cost of 30 gives
            // <color=#00FF00>30</color>, and an unaffordable one uses FF0000.
            var color = playerWallet.Afford((int)cost, PlayerWallet.Currency.Relic) ? Color.green : Color.red;
            Price.text = string.Format("<color=#{1}>{0}</color>", cost, ColorUtility.ToHtmlStringRGB(color));
        }
    }

    /// <summary>
    /// Does nothing if the item is already unlocked or its relic cost can't be paid. Otherwise it
    /// unlocks the item, queues its level-2 upgrades and deducts relics. It then refreshes the
    /// counter and the info panel, which now shows the unlocked state.
    /// </summary>
    void UnlockItem()
    {
        var item = UnlockOptions.ElementAt(selUnlockIndex);
        var playerWallet = playerUC.gameObject.GetComponent<PlayerWallet>();
        if (item.Unlocked || !playerWallet.Afford((int)item.Cost, PlayerWallet.Currency.Relic))
        {
            return;
        }

        item.Unlock();
        StartCoroutine(CoAppendUpgrades(item));

        playerWallet.Pay((int)item.Cost, PlayerWallet.Currency.Relic);
        relicCount.text = playerWallet.Relics.ToString();
        UpdateInfo(selUnlockIndex);
    }

    /// <summary>
    /// Each level-2 cost row for the item becomes an upgrade option appended to UpgradeOptions, and
    /// its prefab name goes into a parallel list.
    /// </summary>
    IEnumerator CoAppendUpgrades(SeldaVan.ItemUnlockOption selectedItem)
    {
        var prefabs = new List<string>();
        var query = "select i.id, lc.field, lc.value, lc.cost, i.prefab from item_level_cost as lc join item as i on i.id = lc.id " +
                    $"where lc.id = '{selectedItem.Id}' and lc.level = 2";

        DbUtil.active.Read(query, delegate (DbDataReader reader)
        {
            var opt = new SeldaVan.ItemUpgradeOption
            {
                Id = reader.GetInt64(0),
                Param = reader.GetString(1),
                Value = reader.GetDouble(2),
                Cost = reader.GetInt64(3),
                Level = 2
            };

            UpgradeOptions.Add(opt);
            prefabs.Add(reader.GetString(4));
        });

        // Counting both lists from the end pairs each newly appended option with its own prefab.
        // This relies on every row having been appended when Read returns. One option is
        // initialized and given an icon per frame.
        for (int i = 0; i < prefabs.Count; ++i)
        {
            var opt = UpgradeOptions[UpgradeOptions.Count - 1 - i];
            opt.Initialize(prefabs[prefabs.Count - 1 - i]);
            CreateUpgradeItem(opt);

            yield return null;
        }
    }

    /// <summary>
    /// Same stepping and scrolling as SelectUnlockItem, applied to ParamList and selUpgradeIndex.
    /// </summary>
    void SelectUpgradeItem(int delta)
    {
        if (!UpgradeOptions.Any())
        {
            return;
        }

        selUpgradeIndex = Mathf.Clamp(selUpgradeIndex + delta, 0, UpgradeOptions.Count() - 1);

        int i = 0;
        foreach (var toggle in ParamList.GetComponentsInChildren<Toggle>())
        {
            toggle.isOn = i++ == selUpgradeIndex;
        }
        UpdateInfo(selUpgradeIndex);

        if (selUpgradeIndex > 2 && delta > 0)
        {
            moveItemListContent(212.7f);
        }
        else if (selUpgradeIndex < (UpgradeOptions.Count() - 3) && delta < 0)
        {
            moveItemListContent(-212.7f);
        }
    }

    /// <summary>
    /// Shows the level and the upgraded parameter with its value; the parameter name itself is the
    /// localization key.
    /// </summary>
    void UpdateUpgradeInfo(int index)
    {
        var suffix = LocalizeUtil.Suffix;

        var opt = UpgradeOptions.ElementAt(index);
        ItemTitle.text = LocalizeUtil.GetLocalized("item", "name_" + suffix, "id", opt.Id.ToString());
        ItemCD.text = $"{LocalizeUtil.GetLocalized("localization", suffix, "cn", "等级")}：{opt.Level}";
        Description.text = $"{LocalizeUtil.GetLocalized("localization", suffix, "cn", opt.Param)}: {opt.Value}";

        var playerWallet = playerUC.gameObject.GetComponent<PlayerWallet>();
        pricePanel.SetActive(true);
        // Max-level options show a localized status and gray their icon, like unlocked entries.
        if (opt.Max)
        {
            Price.text = LocalizeUtil.GetLocalized("localization", suffix, "cn", "已满级");
            var toolTip = ParamList.transform.GetChild(selUpgradeIndex).GetComponent<UIItemIconPanelToolTip>();
            if (toolTip)
            {
                toolTip.itemIcon.color = Color.gray;
            }
        }
        else
        {
            var cost = opt.Cost;
            var color = playerWallet.Afford((int)cost, PlayerWallet.Currency.Relic) ? Color.green : Color.red;
            Price.text = string.Format("<color=#{1}>{0}</color>", cost, ColorUtility.ToHtmlStringRGB(color));
        }
    }

    /// <summary>
    /// Refuses at max level or when unaffordable. Otherwise it upgrades, pays and refreshes, so
    /// UpdateInfo shows whatever the option reports after Upgrade.
    /// </summary>
    void UpgradeItem()
    {
        var item = UpgradeOptions.ElementAt(selUpgradeIndex);
        var playerWallet = playerUC.gameObject.GetComponent<PlayerWallet>();
        if (item.Max || !playerWallet.Afford((int)item.Cost, PlayerWallet.Currency.Relic))
        {
            return;
        }

        item.Upgrade();

        playerWallet.Pay((int)item.Cost, PlayerWallet.Currency.Relic);
        relicCount.text = playerWallet.Relics.ToString();
        UpdateInfo(selUpgradeIndex);
    }

    NorviLor.ItemBase FindPlayerItem(NorviLor.ItemBase item)
    {
        foreach (NorviLor.ItemBase playerItem in playerUC.Items.AllItems)
        {
            if (playerItem.ItemDescriptionTitle == item.ItemDescriptionTitle)
            {
                return playerItem;
            }
        }

        return null;
    }

    /// <summary>
    /// Target y is clamped to [0, content height - 700]; for example, with height 1500, y 700 and
    /// offset +212.7 the target of 912.7 clamps to 800. LateUpdate performs the move.
    /// </summary>
    void moveItemListContent(float offset)
    {
        startPosition = itemListRect.localPosition;
        moveTarget = itemListRect.localPosition + new Vector3(0, offset, 0);
        moveTarget.y = Mathf.Clamp(moveTarget.y, 0, itemListRect.rect.height - 700);
        moveList = true;
    }

    /// <summary>
    /// Grants the selected option of the active category through the GrantItem delegate.
    /// </summary>
    public void OnSubmit(BaseEventData eventData)
    {
        if (finished)
        {
            return;
        }

        eventData.Use();
        GrantItem();
    }

    /// <summary>
    /// Implemented explicitly because the public OnCancel UnityEvent field already uses that name.
    /// Setting finished first blocks further input; listeners then run, input is re-enabled and the
    /// panel destroys itself.
    /// </summary>
    void ICancelHandler.OnCancel(BaseEventData eventData)
    {
        if (finished)
        {
            return;
        }

        eventData.Use();
        finished = true;
        OnCancel.Invoke();
        SCBUtility.UnitUtility.EnableInput(true, "Dialog");
        SCBUtility.UnitUtility.EnablePlayer(true);
        Destroy(gameObject);
    }
}
