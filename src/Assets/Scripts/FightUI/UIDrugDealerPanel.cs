/*
 * Shop panel where the player spends Deluxe currency to level persistent skills. Start disables
 * player input, finds the wallet and PlayerAbility on the camera-followed object, prices each
 * offered option at its next level and binds the options to the pot toggles in order, hiding any
 * extra pots. Turning a pot on selects its option and fills the detail labels. Submit pays, learns
 * the option and reprices every pot. Cancel destroys the panel, restores input and raises
 * OnPanelClosed.
 */
using SeldaVan;
using SCBUtility;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIDrugDealerPanel : MonoBehaviour, ISubmitHandler, ICancelHandler, IMoveHandler {
    [SerializeField]
    private Text rupee;
    [SerializeField]
    private Text labelName;
    [SerializeField]
    private Text labelLevel;
    [SerializeField]
    private Text labelParam;
    [SerializeField]
    private Text descArea;
    [SerializeField]
    private Text storyArea;
    [SerializeField]
    private Image icon;

    [SerializeField]
    List<Toggle> pots;

    List<AquirableOption> options;
    PlayerWallet wallet;
    PlayerAbility ability;
    /// <summary>
    /// Index shared by options and pots for the current selection.
    /// </summary>
    int opIndex = 0;

    public event Action OnPanelClosed;

    IEnumerator Start() {
        UnitUtility.EnableInput(false, "Dialog");
        UnitUtility.EnablePlayer(false);
        if (CameraFollower.active) {
            wallet = CameraFollower.active.GetComponent<PlayerWallet>();
            ability = CameraFollower.active.GetComponent<SeldaVan.PlayerAbility>();
        }
        if (wallet) {
            rupee.text = string.Format("{0}", wallet.Deluxe);
        }
        Toggle first = null;
        if (ability) {
            options = ability.GetPersistantSkillOptions(new int[] { 5 });
            // calc prices
            var map = PlayerAbility.AquiredSkills;
            foreach(var op in options) {
                // Price is asked for the next level: an owned level of 2 gives 3, and an unowned
                // skill gives 1.
                long level = 1;
                if (map.ContainsKey(op.Id)) {
                    level += map[op.Id].Level;
                }
                // When no cost exists for the next level, the option is repriced at its current
                // level and then marked with Cost long.MaxValue. UpdatePrice shows that as "--",
                // and SelectOption hides the parameter row for it.
                if (!ability.GetSkillLevelCost(op, level)) {
                    ability.GetSkillLevelCost(op, level - 1);
                    op.Cost = long.MaxValue;
                }
            }
            // Only the first min(options, pots) are bound. For example, 3 options and 5 pots hide
            // pots 3 and 4.
            int cnt = Mathf.Min(options.Count, pots.Count);
            for (int i=0; i<cnt; ++i) {
                var op = options[i];
                var pot = pots[i];
                if (i == 0) {
                    first = pot;
                }
                UpdatePrice(pot, op.Cost, wallet.Afford((int)op.Cost, PlayerWallet.Currency.Deluxe));
                pot.onValueChanged.AddListener(TogglePot);
            }
            for (int i=cnt; i<pots.Count; ++i) {
                pots[i].gameObject.SetActive(false);
            }
        }
        // The first pot is switched on a frame later, which through TogglePot fills the details;
        // with no pots, the panel itself takes selection.
        yield return null;
        if (first) {
            first.isOn = true;
        } else {
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    void UpdatePrice(Toggle t, long price, bool affordable) {
        var col = affordable ? "white" : "red";
        var s = t.GetComponentInChildren<Text>();
        if (s) {
            // long.MaxValue shows as "--"; any other price is wrapped in white when affordable and
            // red when not.
            s.text = price == long.MaxValue ? "--" : $"<color={col}>{price}</color>";
        }
    }

    void TogglePot(bool isOn) {
        if (!isOn) return;
        // The listener is shared by all pots, so the index is found by searching for the pot that
        // is on.
        int idx = pots.FindIndex(m => m.isOn);
        if (idx < 0) return;
        SelectOption(idx);
    }

    [SerializeField]
    AK.Wwise.Event naviSound = new AK.Wwise.Event();
    [SerializeField]
    AK.Wwise.Event confirmSound = new AK.Wwise.Event();
    [SerializeField]
    AK.Wwise.Event cancelSound = new AK.Wwise.Event();

    void SelectOption(int index) {
        if (options == null || index >= options.Count) return;
        opIndex = index;
        var op = options[index];
        labelName.text = op.Name;
        labelLevel.text = string.Format("{0:F0}", op.Level);
        // The parameter row is hidden when there is no further level or the option's level is 1;
        // otherwise it shows the current value, then the next value in green.
        if (op.Cost == long.MaxValue || op.Level == 1) {
            labelParam.transform.parent.gameObject.SetActive(false);
        } else {
            var fmt = op.GetParamFormat();
            var curValue = string.Format(fmt, op.Current);
            var nextValue = string.Format(fmt, op.Param);
            labelParam.text = curValue + " → <color=#00FF00>" + nextValue + "</color>";
            labelParam.transform.parent.gameObject.SetActive(true);
        }
        descArea.text = op.Description;
        storyArea.text = op.Story;

        icon.sprite = null;
        // The icon comes from the first SpriteRenderer in the pickup prefab loaded from Resources
        // at PrefabPath; without one, the icon is hidden.
        var item = Resources.Load<PassiveSkill_ItemPickUp>(op.PrefabPath);
        if (item) {
            var spr = item.GetComponentInChildren<SpriteRenderer>();
            if (spr) {
                icon.sprite = spr.sprite;
                icon.gameObject.SetActive(true);
            }
        }
        if (!icon.sprite) {
            icon.gameObject.SetActive(false);
        }

        // Selection returns to the panel so move, submit and cancel arrive here rather than at the
        // toggle.
        EventSystem.current.SetSelectedGameObject(gameObject);
    }

    void UpgradeAbility(AquirableOption op) {
        if (!ability) {
            return;
        }
        ability.Learn(op);
        var ct = pots[opIndex];
        // After learning, the price of the following level is fetched; if none exists, the pot
        // shows "--".
        if (!ability.GetSkillLevelCost(op, op.Level+1)) {
            op.Cost = long.MaxValue;
            UpdatePrice(ct, op.Cost, true);
        } else {
            if (wallet) {
                UpdatePrice(ct, op.Cost, wallet.Afford((int)op.Cost, PlayerWallet.Currency.Deluxe));
            }
        }

        SelectOption(opIndex);

        // The other pots are repriced because the balance has just dropped.
        for (int i=0; i<Mathf.Min(options.Count, pots.Count); ++i) {
            if (i == opIndex) continue;
            if (wallet) {
                var price = options[i].Cost;
                UpdatePrice(pots[i], price, wallet.Afford((int)price, PlayerWallet.Currency.Deluxe));
            }
        }

        if (wallet) {
            rupee.text = string.Format("{0}", wallet.Deluxe);
        }
    }

    void ToggleNext(int delta) {
        // Clamped to the bound pots. For example, opIndex 0 with delta -1 stays 0 and returns.
        // With no bound pots the upper bound is -1, so n becomes -1 and the next check stops.
        int n = Mathf.Clamp(opIndex + delta, 0, Mathf.Min(options.Count, pots.Count) - 1);
        if (n == opIndex) return;
        if (n < 0) return;
        // Switching the pot on goes through TogglePot to SelectOption.
        pots[n].isOn = true;
    }

    public void OnSubmit(BaseEventData eventData) {
        Submit();
        eventData.Use();
    }

    public void OnCancel(BaseEventData eventData) {
        eventData.Use();
        Cancel();
    }

    public void OnMove(AxisEventData eventData) {
        var dir = eventData.moveDir;
        if (dir == MoveDirection.Up || dir == MoveDirection.Left) {
            ToggleNext(-1);
        } else if (dir == MoveDirection.Down || dir == MoveDirection.Right) {
            ToggleNext(1);
        }
        eventData.Use();
        naviSound.Post(wallet.gameObject);
    }

    public void Submit() {
        if (opIndex < 0 || opIndex >= options.Count) return;
        var op = options[opIndex];
        // The confirm sound is posted whether or not payment succeeded.
        if (wallet && wallet.Pay((int)op.Cost, PlayerWallet.Currency.Deluxe)) {
            UpgradeAbility(op);
        }
        confirmSound.Post(wallet.gameObject);
    }

    public void Cancel() {
        cancelSound.Post(wallet.gameObject);
        // Destroy takes effect at the end of the frame, so the input restore and the close event
        // below still run.
        Destroy(gameObject);
        UnitUtility.EnableInput(true, "Dialog");
        UnitUtility.EnablePlayer(true);
        OnPanelClosed?.Invoke();
    }

}
