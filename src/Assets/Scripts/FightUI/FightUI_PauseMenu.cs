/*
 * Runs the in-game pause menu from player 0's Rewired input. Outside pause, Update watches for the
 * Pause button and, when no dialog, fade or Interact press blocks it, calls Pause. Pause switches
 * input to the "Pause" map, shows root, fills the info panels in a coroutine and triggers the
 * FadeIn animation. Game time is frozen and unfrozen only by the stages passed to OnStage. While
 * paused, this object holds UI selection and forwards move and submit events to the panel in
 * movingPanels chosen by curPanelIndex. A one-second timer on unscaled time debounces opening and
 * closing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;
using Fungus;
using SCBUI;
using NorviLor;
using SCBUtility;
using SeldaVan;
using UnitSpawn;
using Mivador;
using SCBInput;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(SCBUtility.BgmUtil))]
public class FightUI_PauseMenu : MonoBehaviour, IMoveHandler, ISubmitHandler {
    public GameObject DefaultBtn;

    /// <summary>
    /// Selection to restore when the EventSystem loses its selection while paused; starts as this
    /// object.
    /// </summary>
    private GameObject _lastSelected;
    [SerializeField]
    private BgmUtil bgmUtil;

    /// <summary>
    /// Set by Pause and cleared only at the FadeOutEnd stage or in OnReturnHome, so Update still
    /// treats the menu as open while it fades out.
    /// </summary>
    private bool _pause;
    /// <summary>
    /// Unscaled time before which Update ignores all input; set one second ahead after pausing or
    /// resuming.
    /// </summary>
    private float timer;

    private HashSet<int> InputMaps = new HashSet<int>();

    [SerializeField]
    private GameObject root;
    [SerializeField]
    private ToggleGroup tabGroup;
    private Toggle[] tabs;

    [SerializeField]
    UIPlayerStatus[] playerStats;
    [SerializeField]
    UIBackpack backpack;
    [SerializeField]
    UIRelicBook relicBook;
    [SerializeField]
    UISystem system;
    /// <summary>
    /// Index into movingPanels, or -1 when no panel is chosen.
    /// </summary>
    public int curPanelIndex = -1;
    IPausePage[] movingPanels;

    void Start() {
        // This order fixes the index mapping: 0 is backpack, 1 is relicBook, 2 is system.
        movingPanels = new IPausePage[] { backpack, relicBook, system };
        _lastSelected = gameObject;
        if (backpack && playerStats!=null) {
            // A weapon change in the backpack makes every player status panel reconfigure itself.
            backpack.OnWeaponChanged += () => {
                for (int i=0; i<playerStats.Length; ++i) {
                    playerStats[i].Configure();
                }
            };
        }
        // Registration with MessageCenter is how the OnMessage-tagged handler below is reached.
        MessageCenter.shared.Register(this);
    }

    void Update() {
        if (timer > Time.unscaledTime) {
            return;
        }

        // While the chosen panel reports busy, all pause input is ignored, including closing the
        // menu.
        if (curPanelIndex >= 0 && curPanelIndex < movingPanels.Length && movingPanels[curPanelIndex].IsBusy) {
            return;
        }

        var p = ReInput.players.GetPlayer(0);
        if (_pause) {
            // If nothing is selected, the last selection is put back; otherwise the current
            // selection is remembered for next time.
            if (EventSystem.current.currentSelectedGameObject == null) {
                EventSystem.current.SetSelectedGameObject(_lastSelected);
            } else {
                _lastSelected = EventSystem.current.currentSelectedGameObject;
            }

            // Closing and tab switching only react while the menu object itself holds selection,
            // not a child control.
            if (EventSystem.current.currentSelectedGameObject == gameObject) {
                if (p.GetButtonDown("Pause") || p.GetButtonDown("Cancel")) {
                    Resume();
                } else if (p.GetButtonDown("PageUp")) {
                    tabGroup.FocusPrevOrNext(-1);
                } else if (p.GetButtonDown("PageDown")) {
                    tabGroup.FocusPrevOrNext(1);
                }
            }
        } else {
            var cacheInput = p.GetButtonDown("Pause");
            // Pausing is refused while Interact is held or was just pressed.
            var canPause = !p.GetButton("Interact") && !p.GetButtonDown("Interact");
            if (!cacheInput || !canPause) {
                return;
            }
            if (LoadingImageEffect.active && LoadingImageEffect.active.IsFading) {
                return;
            }
            // No pause while a Fungus say or menu dialog is visible in the hierarchy.
            bool prevMode = ((SayDialog.ActiveSayDialog && SayDialog.ActiveSayDialog.gameObject.activeInHierarchy) || (MenuDialog.ActiveMenuDialog && MenuDialog.ActiveMenuDialog.gameObject.activeInHierarchy));
            if (prevMode) return;

            Pause(p);
            timer = Time.unscaledTime + 1;
        }
    }

    private void Resume() {
        var p = ReInput.players.GetPlayer(0);
        Resume(p);
        timer = Time.unscaledTime + 1;
        // Selection is cleared so the closed menu no longer receives move or submit events.
        EventSystem.current.SetSelectedGameObject(null);
        MessageCenter.shared.SendMessage("PAUSE_GAME", false);
    }

    /// <summary>
    /// Clears selection, waits ten frames, then gives selection back to the menu object.
    /// </summary>
    IEnumerator FadeInEndCoroutine() {
        var e = EventSystem.current;
        e.SetSelectedGameObject(null);
        for (int i=0; i<10; ++i) {
            yield return null;
        }
        e.SetSelectedGameObject(gameObject);
    }

    void Pause(Player player) {
        // All maps are disabled before only "Pause" is enabled, so gameplay input is muted while
        // the menu is open.
        player.controllers.maps.SetAllMapsEnabled(false);
        player.controllers.maps.SetMapsEnabled(true, "Pause");
        InputMgr.shared.CacheButtonDown("");
        bgmUtil.ToggleVolume(true);
        _pause = true;
        // Reset to -1 so the first SelectPanel call after opening plays no switch sound.
        curPanelIndex = -1;
        root.SetActive(true);
        StartCoroutine(CoPopulateInfoPanels());
        GetComponent<Animator>().SetTrigger("FadeIn");
        AkSoundEngine.PostEvent("Play_UI_Menu", gameObject);
        MessageCenter.shared.SendMessage("PAUSE_GAME", true);
    }

    void Resume(Player player) {
        player.controllers.maps.SetAllMapsEnabled(false);
        player.controllers.maps.SetMapsEnabled(true, "Default");
        InputMgr.shared.CacheButtonDown("");
        InputMaps.Clear();
        tabGroup.SetAllTogglesOff();
        root.SetActive(false);
        GetComponent<Animator>().SetTrigger("FadeOut");
        // Each panel is cleared so the next Pause repopulates it from scratch.
        foreach (var p in movingPanels) p.ClearAll();
        bgmUtil.ToggleVolume(false);

        AkSoundEngine.PostEvent("Play_UI_ESC", gameObject);
    }

    public void OnReturnHome() {
        // The game-level pause is lifted and _pause cleared before the Menu scene loads.
        TimeUtil.Unpause(PauseLevel.Game);
        _pause = false;
        var p = ReInput.players.GetPlayer(0);
        if (p != null) {
            p.controllers.maps.SetAllMapsEnabled(false);
            foreach (var i in InputMaps) {
                p.controllers.maps.SetMapsEnabled(true, i);
            }
            InputMgr.shared.CacheButtonDown("");
        }
        InputMaps.Clear();
        UnityEngine.SceneManagement.SceneManager.LoadScene("Menu");
    }

    public void OnStage(string stage) {
        switch (stage) {
            case "FadeInStart":
                TimeUtil.Pause(PauseLevel.Game);
                break;
            case "FadeInEnd":
                StartCoroutine(FadeInEndCoroutine());
                break;
            case "FadeOutStart":
                break;
            case "FadeOutEnd":
                // _pause is cleared only here, after the fade-out, so Update keeps routing input
                // to the paused branch until then.
                TimeUtil.Unpause(PauseLevel.Game);
                _pause = false;
                break;
        }
    }

    [OnMessage("Joystick_Disconnect")]
    private void OnJoystickDisconnected(object w, object l) {
        var player = ReInput.players.GetPlayer(0);
        Pause(player);
    }

    /// <summary>
    /// Turns the new tab's animator On and the previous one Off. For example, going from 0 to 2
    /// lights tab 2, dims tab 0, plays the switch sound and sets curPanelIndex to 2.
    /// </summary>
    public void SelectPanel(int idx) {
        tabs[idx].animator.SetBool("On", true);
        if (curPanelIndex != idx && curPanelIndex >= 0) {
            tabs[curPanelIndex].animator.SetBool("On", false);
        }
        if (curPanelIndex >= 0) {
            AkSoundEngine.PostEvent("Play_UI_Menu_Switch", gameObject);
        }
        curPanelIndex = idx;

        // Selection goes back to the menu object so move and submit keep arriving here.
        EventSystem.current.SetSelectedGameObject(gameObject);
    }

    IEnumerator CoPopulateInfoPanels() {
        var uc = UnitMgr.shared.GetUnit(GameNetWorkMgr.shared.ClientIndex).GetComponent<UnitController>();
        if (uc) {
            backpack.Populate(uc);
            foreach (var ps in playerStats) {
                ps.gameObject.SetActive(true);
            }
            relicBook.PopulateRelics(uc.ThePassiveSkillMgr.AllSkills());
        }
        yield return null;
        // Tabs are collected from the toggle group once, on the first opening, after a one-frame
        // wait.
        if (tabs == null) {
            tabs = tabGroup.GetComponentsInChildren<Toggle>();
        }
        for (int i=0; i<tabs.Length; ++i) {
            // The first tab is switched on; every other tab's animator is reset to its Normal
            // state.
            if (i == 0) tabs[i].isOn = true;
            else tabs[i].animator.Play("Normal");
        }
        yield return null;
        EventSystem.current.SetSelectedGameObject(gameObject);
    }

    public void OnMove(AxisEventData eventData) {
        if (!_pause) return;
        // The move event is consumed even when no panel is chosen, so it does not move the UI
        // selection.
        if (curPanelIndex >= 0 && curPanelIndex < movingPanels.Length) {
            movingPanels[curPanelIndex].HandleMove(eventData.moveDir);
        }
        eventData.Use();
    }

    public void OnSubmit(BaseEventData eventData) {
        if (!_pause) return;
        eventData.Use();
        movingPanels[curPanelIndex].HandleSubmit();
    }

    public void Cancel() {
        Resume();
    }
}
