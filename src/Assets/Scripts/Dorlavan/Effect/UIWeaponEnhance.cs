/*
 * Runs a weapon-enhancement screen. Each time it is enabled, it fills a row of toggle buttons with
 * the local player's weapons, prices and level marks, and turns the first one on a frame later.
 * Selecting a toggle shows the weapon in the first info panel and a preview of its enhanced form
 * in the second. Left and right moves step the selection. Submit pays and either enhances the
 * weapon in place or swaps in a special replacement, then refreshes every price. Cancel reports
 * the number of enhancements to OnFinished and hides the screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SeldaVan;
using SCBUtility;
using NorviLor;
using LordeTo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnitSpawn;

public class UIWeaponEnhance : MonoBehaviour, IMoveHandler, ISubmitHandler, ICancelHandler
{
    [SerializeField]
    private AK.Wwise.Event naviSound = new AK.Wwise.Event();

    [SerializeField]
    private AK.Wwise.Event confirmSound = new AK.Wwise.Event();

    [SerializeField]
    private AK.Wwise.Event cancelSound = new AK.Wwise.Event();

    [SerializeField]
    private List<UIWeaponEnhanceToggle> weapons;

    [SerializeField]
    private List<UIWeaponEnhanceInfoPanel> infoPanels;

    [SerializeField]
    private GameObject arrow;

    [SerializeField]
    private Text coins;

    /// <summary>
    /// Pairs a weapon display-name ID with a prefab that takes that weapon's place when it is
    /// enhanced, instead of the weapon calling its own Enhance.
    /// </summary>
    [Serializable]
    private class SpecialCase
    {
        public string WeaponName;
        public WeaponBase Prefab;
    }

    [SerializeField]
    private SpecialCase[] specialCases;

    /// <summary>
    /// Raised by Cancel with the number of successful purchases since the screen was last enabled.
    /// </summary>
    public event Action<int> OnFinished;

    /// <summary>
    /// Index of the selected toggle; the same index addresses weapons, weaponList and the player's
    /// weapon slot.
    /// </summary>
    private int weaponIndex;

    private int enhanceCounter;

    private PlayerWallet wallet;

    private List<WeaponBase> weaponList;

    /// <summary>
    /// Maps an owned weapon to a hidden instance of its special-case prefab; filled in OnEnable and
    /// emptied for a weapon once it is bought.
    /// </summary>
    private Dictionary<WeaponBase, WeaponBase> specialWeapons;

    private void Awake ()
    {
        specialWeapons = new Dictionary<WeaponBase, WeaponBase> ();
    }

    /// <summary>
    /// Default grade price times (0.75 + 0.05 per weapon level) times 1.5 per enhancement already
    /// done, rounded; e.g. default 100, level 3, enhanced once: 100 × 0.9 × 1.5 = 135.
    /// </summary>
    private int EnhancePrice (WeaponBase w)
    {
        return Mathf.RoundToInt (
            Mivador.Singleton<WeaponDataProviderMgr>.shared.GetDefaultPrice (w.Grade)
            * (0.75f + w.WeaponLevel * 0.05f)
            * Mathf.Pow (1.5f, w.EnhancedCount));
    }

    private void OnEnable ()
    {
        // Reset on every opening, so OnFinished counts only this visit.
        enhanceCounter = 0;

        GameObject player = Mivador.Singleton<UnitMgr>.shared.GetUnit (Mivador.Singleton<GameNetWorkMgr>.shared.ClientIndex);
        // With no local player unit found, the buttons keep their previous state and only focus is
        // taken.
        if (player)
        {
            wallet = player.GetComponent<PlayerWallet> ();
            List<IWeapon> allWpn = player.GetComponent<UnitController> ().Weapons.AllWeapons ();
            // Buttons map to weapons by position; buttons past the player's weapon count are
            // blanked and disabled.
            for (int i = 0; i < weapons.Count; i++)
            {
                var btn = weapons[i];
                if (i < allWpn.Count)
                {
                    var weapon = allWpn[i] as WeaponBase;
                    btn.SetIcon (weapon.Icon);
                    btn.SetLevel (weapon.EnhancedCount, 3);
                    // Enhanced weapons get price 0, which SetPrice shows as '--'.
                    if (weapon.Enhanced)
                    {
                        btn.SetPrice (0);
                    }
                    else
                    {
                        int p = EnhancePrice (weapon);
                        btn.SetPrice (p, wallet.Afford (p), wallet.Discount);

                        // A weapon whose display-name ID matches a special case gets a hidden
                        // instance of the replacement, and its level marks are hidden (max 0).
                        foreach (var special in specialCases)
                        {
                            if (weapon.WeaponDisplayNameID.Equals (special.WeaponName))
                            {
                                var wpn = Instantiate (special.Prefab);
                                wpn.gameObject.SetActive (false);
                                if (!specialWeapons.ContainsKey (weapon))
                                {
                                    specialWeapons.Add (weapon, wpn);
                                }

                                // fake indicator
                                btn.SetLevel (0, 0);
                                break;
                            }
                        }
                    }
                    // Joins the nearest parent ToggleGroup when none is set, so only one weapon is
                    // on at a time.
                    if (!btn.Toggle.group)
                    {
                        btn.Toggle.group = btn.GetComponentInParent<ToggleGroup> ();
                    }
                    btn.Toggle.enabled = true;
                    // Cleared first so reopening the screen does not register ToggleWeapon twice.
                    btn.Toggle.onValueChanged.RemoveAllListeners ();
                    btn.Toggle.onValueChanged.AddListener (ToggleWeapon);
                }
                else
                {
                    btn.SetIcon (null);
                    btn.SetPrice (0);
                    btn.SetLevel (0, 0);
                    btn.Toggle.group = null;
                    btn.Toggle.enabled = false;
                }
                btn.Toggle.isOn = false;
            }

            // Same order as the buttons, so a toggle index reads its weapon here.
            weaponList = allWpn.Cast<WeaponBase> ().ToList ();
            UpdateCoins ();
            StartCoroutine (CoSelectFirst ());
        }
        // Focus on this object routes move, submit and cancel events to the handlers below.
        EventSystem.current.SetSelectedGameObject (gameObject);
    }

    /// <summary>
    /// Turning the first toggle on fires ToggleWeapon, which fills the info panels.
    /// </summary>
    private IEnumerator CoSelectFirst ()
    {
        yield return null;
        weapons[0].Toggle.isOn = true;
    }

    /// <summary>
    /// Shared by every toggle: rather than using the bool to tell which toggle changed, it searches
    /// for the toggle now on. Turn-off events only refocus.
    /// </summary>
    private void ToggleWeapon (bool isOn)
    {
        if (isOn)
        {
            int index = weapons.FindIndex (m => m.Toggle.isOn);
            if (index >= 0)
            {
                weaponIndex = index;
                UpdateInfoPanel (weaponList[index]);
            }
        }
        EventSystem.current.SetSelectedGameObject (gameObject);
    }

    /// <summary>
    /// Panel 0 always shows the weapon; the arrow and panel 1 show a preview only while the weapon
    /// is not yet enhanced. Other weapons are previewed from a temporary copy made by
    /// CreateEnhanced, which is destroyed right after it is shown.
    /// </summary>
    private void UpdateInfoPanel (WeaponBase weapon)
    {
        infoPanels[0].Populate (weapon);
        bool _enhanced = weapon.Enhanced;
        arrow.SetActive (!_enhanced);
        var panel = infoPanels[1];
        panel.gameObject.SetActive (!_enhanced);
        if (_enhanced)
        {
            return;
        }

        if (specialWeapons.ContainsKey (weapon))
        {
            panel.Populate (specialWeapons[weapon]);
        }
        else
        {
            WeaponBase wpn_ = weapon.CreateEnhanced ();
            panel.Populate (wpn_);
            Destroy (wpn_.gameObject);
        }
    }

    private void UpdateCoins ()
    {
        if (wallet)
        {
            coins.text = string.Format ("{0}", wallet.Coins);
        }
    }

    private void SelectNext (int delta)
    {
        // Clamped to the buttons that hold a weapon, so moving past either end stays put; e.g. 4
        // buttons, 3 weapons, index 2, delta +1 stays at 2.
        int next = Mathf.Clamp (weaponIndex + delta, 0, Mathf.Min (weapons.Count, weaponList.Count) - 1);
        weapons[next].Toggle.isOn = true;
    }

    public void OnMove (AxisEventData eventData)
    {
        if (eventData.moveDir == MoveDirection.Left)
        {
            SelectNext (-1);
        }
        else if (eventData.moveDir == MoveDirection.Right)
        {
            SelectNext (1);
        }
        // Consumed, and the navigation sound played, for every direction, including up and down.
        eventData.Use ();
        naviSound.Post (wallet.gameObject);
    }

    public void OnCancel (BaseEventData eventData)
    {
        eventData.Use ();
        Cancel ();
    }

    public void OnSubmit (BaseEventData eventData)
    {
        Submit ();
        eventData.Use ();
    }

    public void Submit ()
    {
        var weapon = weaponList[weaponIndex];
        if (weapon.Enhanced)
        {
            return;
        }
        // Charges the price last stored on the button by SetPrice.
        int price = weapons[weaponIndex].Price;
        if (!wallet.Pay (price))
        {
            return;
        }

        // The hidden replacement takes the old weapon's slot in weaponList and in the unit's
        // weapon set, is picked up and parented to the player, and then the old weapon is
        // destroyed.
        if (specialWeapons.ContainsKey (weapon))
        {
            var uc = wallet.GetComponent<UnitController> ();
            weaponList[weaponIndex] = specialWeapons[weapon];
            uc.Weapons.AddWeapon (specialWeapons[weapon], weaponIndex);

            specialWeapons[weapon].OnPickUp ();
            specialWeapons[weapon].transform.SetParent (wallet.transform);
            specialWeapons.Remove (weapon);

            Destroy (weapon.gameObject);
            weapon = weaponList[weaponIndex];

            weapons[weaponIndex].SetIcon (weapon.Icon);
        }
        else
        {
            weapon.Enhance ();
        }

        UpdateCoins ();
        UpdateInfoPanel (weapon);
        enhanceCounter++;

        weapons[weaponIndex].ShowSfx ();
        // The balance changed, so every slot's price and affordability colour are recomputed.
        for (int i = 0; i < weapons.Count && i < weaponList.Count; i++)
        {
            var w = weaponList[i];
            var _price = w.Enhanced ? 0 : EnhancePrice (w);
            weapons[i].SetPrice (_price, wallet.Afford (_price));
        }
        // Also restores three level marks on a slot that showed a special replacement.
        weapons[weaponIndex].SetLevel (weapon.EnhancedCount, 3);
        confirmSound.Post (wallet.gameObject);
    }

    public void Cancel ()
    {
        // Deactivating the object means the next opening runs OnEnable again.
        cancelSound.Post (wallet.gameObject);
        OnFinished?.Invoke (enhanceCounter);
        gameObject.SetActive (false);
    }
}
