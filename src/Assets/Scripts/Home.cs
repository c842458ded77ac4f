/*
 * Runs the home scene. Awake clears state left by a previous scene and resets the dungeon and
 * round configuration. The Start coroutine waits for the network, spawns the player seated with
 * control off, then stands it up and hands over control. When the save's tutorial stage is
 * Pending, Start stops after the spawn, skipping the stand-up and the EnablePlayer call. Pause
 * handling only begins once CoEnablePlayer installs it in the systemPreferences delegate. Public
 * methods open ability and unlock panels, and unlocked items are then shown one at a time at
 * itemPivot.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using NorviLor;
using SeldaVan;
using System;
using System.Collections.Generic;
using ProceduralDungeon;
using LORVIRAUtility;
using Mivador;
using Fungus;
using Rewired;
using Rewired.Integration.UnityUI;
using SCBUtility;

namespace LordeTo {

///<summary>
/// Home script handles all the logic in home2 scene.
///</summary>
public class Home : MonoBehaviour
{
    [SerializeField]
    private GameObject      PlayerPrefab;
    [SerializeField]
    private Transform       SpawnPosition;
    [SerializeField]
    private Flowchart       tutorialPlot;
    [SerializeField]
    private GameObject      passiveSkillNPC;
    [SerializeField]
    private GameObject      mainCamera;
    [SerializeField]
    private Animator        pauseUI;

    public const float      MaxVolume = 0.6f;
    public const string     SceneName = "home2";

    /// <summary>
    /// Null until CoEnablePlayer assigns HandleSystemPreferences; once set, Update calls it every
    /// frame.
    /// </summary>
    private Action          systemPreferences;

    [SerializeField]
    private Transform       itemPivot;
    /// <summary>
    /// Null when no unlock is in progress; holds a fresh list while a panel is open or its items
    /// are still being shown.
    /// </summary>
    private List<ItemBase>  unlockList = null;

    void Awake() {
        // A player left from an earlier scene is destroyed, so only the one Start instantiates
        // exists.
        GameObject playerGameObject = InitTest.Player;
        if (playerGameObject) {
            Destroy(playerGameObject);
        }

        var miniMap = MiniMap.active;
        if (miniMap) {
            miniMap.Destroy();
        }

        var worldCanvas = WorldSpaceCanvas.current;
        if (worldCanvas) {
            worldCanvas.CleanCache();
        }

        // Prepare next round dungeon data.
        RoundMgr.ResetLevel();
        NextSceneTrigger.ClearLayout();

        // Reset configurations.
        Route.Reset();
        ShopUtil.Reset();
        BlockRule.Reset();
        LayoutMgr.Reset();
        LayoutConfig.Reset();
        KeyValueUtil.Reset();
        UIPanelFoodCoverFlow.Reset();
        HybridConfiguration.ResetAll();

        // Passive skill NPC.
        var showSkillNPC = PrefsUtil.CurSaveData.RollCut;
        if (passiveSkillNPC) {
            passiveSkillNPC.SetActive(showSkillNPC);
        }

        if (EventSystem.current) {
            EventSystem.current.SetSelectedGameObject(
                gameObject
            );
        }
    }

    System.Collections.IEnumerator Start()
    {
        var stage = PrefsUtil.CurSaveData.TutorialStage;

        // A Pending stage runs the opening dialog block; otherwise the main camera is switched on
        // directly.
        if (stage == Tutorial.Stage.Pending) {
            tutorialPlot.ExecuteBlock("sleep talk");
        }
        else if (mainCamera) {
            mainCamera.SetActive(true);
        }

        GameNetWorkMgr.shared.ConnectNetwork(gameObject.name);

        // The spawned unit takes its instance ID from the client index, so spawning waits for the
        // connection.
        while (!GameNetWorkMgr.shared.IsConnected) {
            yield return null;
        }

        yield return null;

        // The player is sitting down at first.
        GameObject player = Instantiate(
            PlayerPrefab,
            SpawnPosition.position,
            Quaternion.identity
        );
        var unit = player.GetComponent<UnitController>();
        // The unit gets a very large HP cap and starts seated, with its behaviour-tree controller
        // and AI off, so no input moves it.
        unit.HPMAX = 999999;
        unit.Orientation = UnitOrientation.RIGHT;
        unit.UnitInstanceID = GameNetWorkMgr.shared.ClientIndex;
        var msgCenter = unit.GetComponent<UnitBehaviorTreeMsgCenter>();
        msgCenter.enabled = false;
        msgCenter.EnableAIController(false);

        unit.ActionMgr.ActiveActionCategory.DoAction(
            "Sit", UnitOrientation.DOWN
        );

        // Camera following is only enabled once a main camera exists.
        while (!Camera.main) {
            yield return null;
        }

        // The camera always follows after mainUnit.
        CameraFollower.active.EnableCameraFollower();

        msgCenter.EnableAIController(false);

        // No roll cost at home.
        var roll = player.GetComponent<PlayerRollController>();
        if (roll) {
            roll.RollCost = 0.0f;
        }

        // Disable player glowing.
        var light = player.GetComponentInChildren<PlayerLightController>();
        if (light) {
            Destroy(light);
        }

        // Wait until loading image has been fadeout.
        if (LoadingImageEffect.active &&
            LoadingImageEffect.active.NeedFadeOut)
        {
            yield return new WaitForSeconds(1.0f);
            LoadingImageEffect.FadeOut();
        }

        // In the tutorial, the unit stays seated with control off from here on.
        if (stage == Tutorial.Stage.Pending)
            yield break;

        // Standup.
        yield return new WaitForSeconds(1.0f);
        unit.ActionMgr.ActiveActionCategory.DoAction(
            "Lookup", UnitOrientation.DOWN
        );
        yield return new WaitForSeconds(1.0f);

        // EnablePlayer plays Getup, marks the tutorial Finished and restores control after a
        // further second.
        EnablePlayer();

        if (LoadingImageEffect.active) {
            Destroy(LoadingImageEffect.active.gameObject);
        }
    }

    void Update() {
        if (systemPreferences != null) {
            systemPreferences();
        }

        // GetKey reports keys that are held, so clearing enabled stops Update from firing the load
        // again on later frames.
        if (Input.GetKey(KeyCode.T) && Input.GetKey(KeyCode.E)) {
            enabled = false;
            SceneManager.LoadScene("EnemyTest");
        }

        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.Alpha5)) {
            enabled = false;
            LayoutMgr.Generate(
                Resources.Load<LayoutConfig>("Dungeon/Chapter_02.2"),
                LayoutMgr.Mode.Replace
            );
        }

        // The following hotkeys are used for testing the boss's behaviour.
        if (!PlayerHPTest.IsHackEnabled) {
            return;
        }

        // Each of these combinations replaces the current layout with the named config and
        // disables Update, like the ones above.
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.B)) {
            enabled = false;
            LayoutMgr.Generate(
                Resources.Load<LayoutConfig>("Dungeon/MapArcher"),
                LayoutMgr.Mode.Replace
            );
        }

        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.Alpha2)) {
            enabled = false;
            LayoutMgr.Generate(
                Resources.Load<LayoutConfig>("Dungeon/Chapter_02"),
                LayoutMgr.Mode.Replace
            );
        }

        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.Alpha3)) {
            enabled = false;
            LayoutMgr.Generate(
                Resources.Load<LayoutConfig>("Dungeon/Chapter_03"),
                LayoutMgr.Mode.Replace
            );
        }

        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.Alpha4)) {
            enabled = false;
            LayoutMgr.Generate(
                Resources.Load<LayoutConfig>("Dungeon/MapMonkBoss"),
                LayoutMgr.Mode.Replace
            );
        }
    }

    void HandleSystemPreferences()
    {
        // Pause is ignored while a say or menu dialog is active in the hierarchy.
        if ((SayDialog.ActiveSayDialog &&
             SayDialog.ActiveSayDialog.gameObject.activeInHierarchy) ||
            (MenuDialog.ActiveMenuDialog &&
             MenuDialog.ActiveMenuDialog.gameObject.activeInHierarchy))
        {
            return;
        }

        var p = ReInput.players.GetPlayer(0);
        // Pause counts only when Interact is neither held nor just pressed, so pressing both
        // together does nothing.
        if (p.GetButtonDown("Pause") &&
            !p.GetButton("Interact") &&
            !p.GetButtonDown("Interact"))
        {
            // Every Rewired map is switched off and only the Dialog map re-enabled, so only
            // actions in that map remain active while paused.
            p.controllers.maps.SetAllMapsEnabled(false);
            p.controllers.maps.SetMapsEnabled(true, "Dialog");

            pauseUI.SetTrigger("FadeIn");
            UnitUtility.EnablePlayer(false);
        }
    }

    public void EnablePlayer() {
        // Takes the first UnitController found in the scene as the player.
        var player = FindObjectOfType<UnitController>();
        player.ActionMgr.ActiveActionCategory.DoAction(
            "Getup", UnitOrientation.DOWN
        );

        // The tutorial is marked finished and saved before control returns, so later visits skip
        // the Pending branch in Start.
        PrefsUtil.CurSaveData.TutorialStage = Tutorial.Stage.Finished;
        PrefsUtil.Save();

        StartCoroutine(CoEnablePlayer(player));
    }

    System.Collections.IEnumerator CoEnablePlayer(UnitController player) {
        yield return new WaitForSeconds(1.0f);

        var msgCenter = player.GetComponent<UnitBehaviorTreeMsgCenter>();
        msgCenter.enabled = true;
        msgCenter.EnableAIController(true);

        // Pause handling starts only from here.
        systemPreferences = HandleSystemPreferences;

        EventSystem.current.SetSelectedGameObject(gameObject);
        UnitUtility.EnableInput(true, "Dialog");
    }

    public void ShowRelicsPanel() {
        var abilityBehaviors = FindObjectOfType<PlayerAbility>();
        // Each panel method does nothing when no PlayerAbility is in the scene.
        if (abilityBehaviors) {
            abilityBehaviors.ShowRelicsPanel();
        }
    }

    public void ShowKaratePanel() {
        var abilityBehaviors = FindObjectOfType<PlayerAbility>();
        if (abilityBehaviors) {
            abilityBehaviors.ShowKarateSkillsPanel();
        }
    }

    public void ShowBowPanel() {
        var abilityBehaviors = FindObjectOfType<PlayerAbility>();
        if (abilityBehaviors) {
            abilityBehaviors.ShowBowSkillsPanel();
        }
    }

    public void ToggleBossMode(bool bossOnly) {
        AppConfig.SetBossMode(bossOnly);
    }

    public void ShowItemsUnlockPanel() {
        // A non-empty list means items from an earlier panel are still pending, so a second panel
        // is refused.
        if (unlockList != null && unlockList.Count > 0)
            return;

        var player = FindObjectOfType<PlayerAbility>();
        if (player) {
            var panel = player.ShowItemsUnlockPanel();
            if (panel) {
                // The handlers read unlockList when they run, and the list is created below once
                // the panel is shown. OnFinished then spawns the collected items.
                panel.OnUnlocked += (prefab) => {
                    unlockList.Add(prefab);
                };
                panel.OnFinished += () => {
                    StartCoroutine(CoCreateUnlockItems());
                };
            }

            // The list is created even when no panel comes back, and the guard above lets another
            // attempt through while it stays empty.
            unlockList = new List<ItemBase>();
        }
    }

    System.Collections.IEnumerator CoCreateUnlockItems() {
        if (unlockList == null)
            yield break;

        foreach (var item in unlockList) {
            CreateUnlockedItem(item);

            // The next item waits until the pivot's children are gone, polling every half second,
            // so items appear one at a time.
            while (itemPivot.childCount > 0) {
                yield return new WaitForSeconds(0.5f);
            }
        }

        // Clearing the list lets ShowItemsUnlockPanel open a panel again.
        unlockList = null;
    }

    void CreateUnlockedItem(ItemBase prefab) {
        var spine = itemPivot.GetComponentInParent<Spine.Unity.SkeletonAnimation>();
        // Without a SkeletonAnimation on the pivot or one of its parents, the item is not created
        // at all.
        if (!spine)
            return;

        var tx = Instantiate(prefab).transform;
        tx.SetParent(itemPivot);
        // The instance sits at the pivot origin at unit scale, then the chest_blue clip plays once
        // on track 0.
        tx.localScale = Vector3.one;
        tx.localPosition = Vector3.zero;

        // Start animation.
        spine.AnimationState.SetAnimation(0, "chest_blue", false);
    }
}

}
