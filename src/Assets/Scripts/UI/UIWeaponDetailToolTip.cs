/*
 * Shows a modal weapon-swap panel when a weapon is offered. CallPanel pauses battle, records and
 * disables the player's enabled input maps except the Swapweapon category, stops the pickup's
 * physics and fills the panels; OnResume undoes all of this. While the panel is open, Update maps
 * Cancel, Confirm and NextWeapon presses to the matching methods. The two current-weapon panels
 * are layered by canvas sorting order so the selected one is drawn on top. Confirm passes the
 * selected slot index to the new weapon's Pickup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mivador;
using Rewired;
using SCBInput;
using SCBUI;
using SeldaVan;
using NorviLor;
using UnitSpawn;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIWeaponDetailToolTip : MonoBehaviour
{
    public UIPanelPropertiesToolTips CurWeaponPanel_1;
    public UIPanelPropertiesToolTips CurWeaponPanel_2;
    public UIPanelPropertiesToolTips NewWeaponPanel;

    private GameObject pickupWeapon;
    private ItemPick itemPickObj;

    private GameObject _lastSelected;

    private int selectedIndex = 0;
    private bool isCalled = false;
    private bool isSwapping = false;

    /// <summary>
    /// Maps that were enabled when the panel opened; OnResume re-enables exactly these and then
    /// clears the set.
    /// </summary>
    private HashSet<ControllerMap> InputMaps = new HashSet<ControllerMap>();

    private float nextSelectTime;

    private void Update()
    {
        var input = ReInput.players.GetPlayer(0);
        if (isCalled)
        {
            if (input.GetButtonDown("Cancel"))
            {
                Cancel();
            }
            else if (input.GetButtonDown("Confirm"))
            {
                Confirm();
            }
            else if (input.GetButtonDown("NextWeapon"))
            {   
                Change();
            }
        }
    }

    private IEnumerator CoSwapPanel()
    {
        // isSwapping keeps Change from starting another swap until this coroutine ends, about 0.55
        // s after it starts.
        isSwapping = true;
        if(selectedIndex == 0)
        {
            selectedIndex = 1;
        } 
        else
        {
            selectedIndex = 0;
        }
        var unit = itemPickObj.GetComponentInParent<UnitController>();
        if(unit)
        {
            unit.Weapons.NextWeapon(false);
        }

        var offsetTweak = new Vector3(30, 45);
        var p0 = CurWeaponPanel_1.transform.localPosition;
        var p1 = CurWeaponPanel_2.transform.localPosition;
        var duration = 0.5f;

        var tween = LeanTween.moveLocal(CurWeaponPanel_1.gameObject, p0 - offsetTweak, duration);
        tween.setEasePunch();
        // The tweens ignore time scale and the waits use real time, so the animation runs whatever
        // Time.timeScale is.
        tween.setIgnoreTimeScale(true);
        var tween2 = LeanTween.moveLocal(CurWeaponPanel_2.gameObject, p1 + offsetTweak, duration);
        tween2.setEasePunch();
        tween2.setIgnoreTimeScale(true);
        AkSoundEngine.PostEvent("Play_UI_SwitchWeapon", gameObject);

        yield return new WaitForSecondsRealtime(0.05f);
        
        var tempDepth = CurWeaponPanel_1.GetComponent<Canvas>().sortingOrder;
        CurWeaponPanel_1.GetComponent<Canvas>().sortingOrder = CurWeaponPanel_2.GetComponent<Canvas>().sortingOrder;
        CurWeaponPanel_2.GetComponent<Canvas>().sortingOrder = tempDepth;

        // UpdateLeftPanels rereads selectedIndex from the unit's current weapon and sets the
        // sorting orders again, so the final layering follows the unit, not the toggle above.
        UpdateLeftPanels();

        yield return new WaitForSecondsRealtime(duration);

        isSwapping = false;
    }

    public void CallPanel(GameObject newWeapon, ItemPick itemPick)
    {
        var input = ReInput.players.GetPlayer(0);

        InputMaps.Clear();

        pickupWeapon = newWeapon;
        itemPickObj = itemPick;
        // Takes the parent's Rigidbody2D out of simulation while the panel is open; OnResume turns
        // it back on.
        itemPick.transform.parent.GetComponentInParent<Rigidbody2D>().simulated = false;
        foreach (var inputMap in input.controllers.maps.GetAllMaps())
        {
            if (inputMap.enabled)
            {
                InputMaps.Add(inputMap);
            }
        }

        // The maps that were enabled are recorded first, so turning all of them off here can be
        // undone exactly.
        input.controllers.maps.SetAllMapsEnabled(false);
        input.controllers.maps.SetMapsEnabled(true, "Swapweapon");
        InputMgr.shared.CacheButtonDown("", 0);
        isCalled = true;
        StartCoroutine(CoPopulateInfoPanels(newWeapon));
        GetComponent<Animator>().SetTrigger("FadeIn");
        TimeUtil.Pause(PauseLevel.Battle);
        MessageCenter.shared.SendMessage("PAUSE_GAME", true);
    }

    private IEnumerator CoPopulateInfoPanels(GameObject newWeapon)
    {
        UpdateLeftPanels();
        newWeapon.GetComponent<WeaponBase>().UpdateInfoPanel(NewWeaponPanel, true);
        // Both panels are filled synchronously when StartCoroutine starts this; the coroutine then
        // only waits for the end of the frame.
        yield return new WaitForEndOfFrame();
    }

    private void UpdateLeftPanels()
    {
        var myUnit = UnitMgr.shared.GetUnit(GameNetWorkMgr.shared.ClientIndex)?.GetComponent<UnitController>();
        if (myUnit)
        {
            var myWeapons = myUnit.Weapons.AllWeapons();

            var existWeaponCount = myWeapons.Count;
            selectedIndex = myUnit.Weapons.CurWeaponIndex;

            // 这里要显示的武器只限有两把武器时才弹出UI
            if(selectedIndex >= 2)
            {
                selectedIndex = 0;
            }

            // Panels are refreshed only when the unit has at most two weapons. The selected slot
            // gets sorting order 12 and the other 11, so with CurWeaponIndex 1, panel 2 is drawn
            // above panel 1.
            if (existWeaponCount <= 2)
            {
                if (existWeaponCount >= 1)
                {              
                    myWeapons[0].WeaponGameObject.GetComponent<WeaponBase>().UpdateInfoPanel(CurWeaponPanel_1, true);
                }
                if (existWeaponCount >= 2)
                {
                    myWeapons[1].WeaponGameObject.GetComponent<WeaponBase>().UpdateInfoPanel(CurWeaponPanel_2, true);
                }
                CurWeaponPanel_1.GetComponent<Canvas>().sortingOrder = selectedIndex == 0 ? 12 : 11;
                CurWeaponPanel_2.GetComponent<Canvas>().sortingOrder = selectedIndex == 1 ? 12 : 11;
            }
        }
    }

    public void OnResume()
    {
        // The restore steps are guarded so that the set is cleared, time is unpaused and
        // PAUSE_GAME false is sent even if one of them throws.
        try
        {
            GetComponent<Animator>().SetTrigger("FadeOut");
            isCalled = false;
            itemPickObj.transform.parent.GetComponentInParent<Rigidbody2D>().simulated = true;

            var input = ReInput.players.GetPlayer(0);

            if (input != null)
            {
                foreach (var inputMap in InputMaps)
                {
                    inputMap.enabled = true;
                }
                input.controllers.maps.SetMapsEnabled(false, "Swapweapon");
                InputMgr.shared.CacheButtonDown("", 0);
            }
        } catch(Exception ex)
        {
            Debug.LogException(ex);
        }
        InputMaps.Clear();
        TimeUtil.Unpause(PauseLevel.Battle);
        EventSystem.current.SetSelectedGameObject(null);
        AkSoundEngine.PostEvent("Play_UI_ESC", gameObject);
        MessageCenter.shared.SendMessage("PAUSE_GAME", false);
    }

    public void Change()
    {
        if(!isSwapping)
        {
            StartCoroutine(CoSwapPanel());
        }
    }

    public void Cancel()
    {
        OnResume();
    }

    public void Confirm()
    {
        var newWeaponBase = pickupWeapon.GetComponent<WeaponBase>();

        if (newWeaponBase)
        {
            newWeaponBase.Pickup(selectedIndex);
        }

        OnResume();
    }
}
