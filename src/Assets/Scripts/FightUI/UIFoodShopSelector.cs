/*
 * Coin shop selector for supply items. The item-to-price map comes from AddPredefinedItems, which
 * must be called before Start reads it. Start sets up one MiniShopItem per map entry in
 * enumeration order, hides the rest, and hooks each toggle to record its index and show the title
 * and description. Move steps focus through the toggle group with a short lock between steps.
 * Submit pays and raises OnItemSelected, and Cancel raises OnCancel a frame later; both then
 * destroy the panel. The finished flag blocks further input once cancelling starts.
 */
using SCBUI;
using NorviLor;
using SeldaVan;
using SCBUtility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnitSpawn;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIFoodShopSelector : MonoBehaviour, IMoveHandler, ISubmitHandler, ICancelHandler {
    public List<Toggle> ItemPanels = new List<Toggle>();
    /// <summary>
    /// Position in the map's enumeration order; -1 until the first toggle turns on.
    /// </summary>
    int selectedIndex = -1;

    bool finished = false;

    public Text ItemTitle;
    public Text Description;

    public UnityEvent OnCancel;
    public event Action<int> OnItemSelected;

    ToggleGroup toggleGroup;
    /// <summary>
    /// Seconds during which move input is ignored after each step.
    /// </summary>
    float lockTime = 0.2f;
    bool lockMove;
    float lockElapsedTime;

    UnitController playerUC;

    IDictionary<SupplyPickUp, int> supplyItemsToBuy;

    void OnEnable() {
        finished = false;
    }

    void LateUpdate() {
        // Time is counted only while locked, and the unlock happens on the first frame after the
        // count passes 0.2 s.
        if (lockElapsedTime > lockTime) {
            lockElapsedTime = 0;
            lockMove = false;
        } else if (lockMove) {
            lockElapsedTime += Time.deltaTime;
        }
    }

    [SerializeField]
    AK.Wwise.Event naviSound = new AK.Wwise.Event();
    [SerializeField]
    AK.Wwise.Event confirmSound = new AK.Wwise.Event();
    [SerializeField]
    AK.Wwise.Event cancelSound = new AK.Wwise.Event();

    void Start() {
        var MyPet = UnitMgr.shared.GetUnit(GameNetWorkMgr.shared.ClientIndex);
        playerUC = MyPet.GetComponent<UnitController>();

        ItemPanels.Clear();
        toggleGroup = GetComponentInChildren<ToggleGroup>();
        string localizeSuffix = LocalizeUtil.Suffix;
        string randomFx = LocalizeUtil.GetLocalized("localization", localizeSuffix, "cn", "随机增加角色属性");

        var wallet = MyPet.GetComponent<PlayerWallet>();
        var minis = toggleGroup.GetComponentsInChildren<MiniShopItem>(true);
        for (int i = 0; i < minis.Length; ++i) {
            // A per-iteration copy, so each listener keeps its own index instead of the loop's
            // last value.
            int index = i;
            if (index >= supplyItemsToBuy.Count) {
                minis[i].gameObject.SetActive(false);
                continue;
            }
            // ElementAt walks the dictionary's enumeration, so slot i shows whichever entry comes
            // i-th.
            var pair = supplyItemsToBuy.ElementAt(i);
            minis[i].Setup(pair.Key, wallet, pair.Value);
            minis[i].gameObject.SetActive(true);
            var t = minis[i].GetComponent<Toggle>();
            t.onValueChanged.AddListener((bool isOn) => {
                if (isOn) {
                    SelectIndex(index);
                    var supply = pair.Key;
                    ItemTitle.text = supply.Title;
                    // Items with random effects get an extra colored line holding the localized
                    // random-effect text.
                    Description.text = supply.RandomEffectCount > 0
                        ? string.Format("{0}\n<color=#{2}>* {1}</color>", supply.Description, randomFx, "F8A43C")
                        : supply.Description;
                    EventSystem.current.SetSelectedGameObject(gameObject);
                }
            });
            ItemPanels.Add(t);
        }

        UnitUtility.EnableInput(false, "Dialog");
        UnitUtility.EnablePlayer(false);

        // Turning the first toggle on fires its listener, which fills the title and description.
        if (ItemPanels.Count > 0) ItemPanels[0].isOn = true;
        else {
            ItemTitle.text = string.Empty;
            Description.text = string.Empty;
        }

        EventSystem.current.SetSelectedGameObject(base.gameObject);
    }

    public void AddPredefinedItems(IDictionary<SupplyPickUp, int> itemPriceMap) {
        supplyItemsToBuy = itemPriceMap;
    }

    void SelectIndex(int index) {
        if (selectedIndex == index) return;
        selectedIndex = index;
    }

    IEnumerator CoCancel() {
        finished = true;
        // The close waits one frame before the sound, event, input restore and destroy.
        yield return null;
        cancelSound.Post(playerUC.gameObject);
        OnCancel.Invoke();
        UnitUtility.EnableInput(true, "Dialog");
        UnitUtility.EnablePlayer(true);
        Destroy(gameObject);
        EventSystem.current.SetSelectedGameObject(null);
    }

    IEnumerator CoGrantItem() {
        // The price is looked up by selectedIndex. If the wallet cannot afford it, nothing happens
        // and the panel stays open.
        int price = supplyItemsToBuy.ElementAt(selectedIndex).Value;
        var wallet = playerUC.gameObject.GetComponent<PlayerWallet>();
        if (!wallet.Afford(price, PlayerWallet.Currency.Coin)) {
            yield break;
        }
        wallet.Pay(price, PlayerWallet.Currency.Coin);
        confirmSound.Post(playerUC.gameObject);
        OnItemSelected?.Invoke(selectedIndex);
        Destroy(gameObject);
        yield break;
    }

    public void OnMove(AxisEventData eventData) {
        // Moves are dropped while locked; each accepted move sets the lock again.
        if (finished || lockMove) return;
        var dir = eventData.moveDir;
        switch (dir) {
        case MoveDirection.Left:
        case MoveDirection.Up:
            toggleGroup.FocusPrevOrNext(-1);
            break;
        case MoveDirection.Right:
        case MoveDirection.Down:
            toggleGroup.FocusPrevOrNext(1);
            break;
        }
        eventData.Use();
        lockMove = true;
        naviSound.Post(playerUC.gameObject);
    }

    public void OnSubmit(BaseEventData eventData) {
        Submit();
        eventData.Use();
    }

    /// <summary>
    /// Implemented explicitly because the public UnityEvent field already uses the name OnCancel.
    /// </summary>
    void ICancelHandler.OnCancel(BaseEventData eventData) {
        Cancel();
        eventData.Use();
    }

    public void Submit() {
        if (finished) return;
        StartCoroutine(CoGrantItem());
    }

    public void Cancel() {
        if (finished) return;
        StartCoroutine(CoCancel());
    }
}
