/*
 * Sets up input for the tutorial scene and spawns a seated player with control off on request.
 * Public methods let other objects play a stand-up action and hand back control. The Stage enum is
 * the tutorial state kept in the save data.
 */
using Rewired;
using Rewired.Integration.UnityUI;
using SeldaVan;
using UnityEngine;

namespace LordeTo {

public class Tutorial : MonoBehaviour
{
    public enum Stage
    {
        Pending,
        Finished
    }

    [SerializeField]
    private InputManager prefab;
    [SerializeField]
    private RewiredStandaloneInputModule inputMudule;

    [SerializeField]
    private GameObject PlayerPrefab;
    [SerializeField]
    private Transform SpawnPosition;

    private GameObject player;

    System.Collections.IEnumerator Start()
    {
        // When no InputManager exists, one is created and the loop waits frame by frame for
        // Rewired. The input module's Awake is then sent again so it initializes with Rewired
        // ready.
        if (!FindObjectOfType<InputManager>()) {
            Instantiate(prefab);

            while (!ReInput.isReady)
            {
                yield return new WaitForEndOfFrame();
            }

            inputMudule.SendMessage("Awake");
        }

        inputMudule.enabled = true;
        SCBUtility.UnitUtility.EnableInput(false, "Dialog");
    }

    System.Collections.IEnumerator CoSpawnPlayer() {
        GameNetWorkMgr.shared.ConnectNetwork(gameObject.name);

        while (!GameNetWorkMgr.shared.IsConnected) {
            yield return null;
        }

        player = Instantiate(
            PlayerPrefab,
            SpawnPosition.position,
            Quaternion.identity
        );
        var unit = player.GetComponent<UnitController>();
        // The instance ID is the network client index, which is why spawning waits for the
        // connection.
        unit.UnitInstanceID = GameNetWorkMgr.shared.ClientIndex;

        var light = player.GetComponentInChildren<PlayerLightController>();
        if (light) {
            Destroy(light);
        }

        // Control stays off after spawning until EnablePlayer(true) is called.
        EnablePlayer(false);
        unit.ActionMgr.ActiveActionCategory.DoAction(
            "Sit", UnitOrientation.LEFT
        );
    }

    public void SpawnPlayer() {
        StartCoroutine(CoSpawnPlayer());
    }

    public void PlayerStandup(string animation)
    {
        // SpawnPlayer's coroutine must have finished first, since player is null before then.
        var unit = player.GetComponent<UnitController>();

        unit.ActionMgr.ActiveActionCategory.DoAction(
            animation, UnitOrientation.LEFT
        );
    }

    public void EnablePlayer(bool enable)
    {
        var msgCenter = player.GetComponent<UnitBehaviorTreeMsgCenter>();
        if (msgCenter) {
            msgCenter.enabled = enable;
            msgCenter.EnableAIController(enable);
        }

        // Input is only re-enabled here; disabling leaves the input settings as they are.
        if (enable) {
            SCBUtility.UnitUtility.EnableInput(true, "Dialog");
        }
    }
}

}
