/*
 * Sets up a test scene: it joins a network room, waits for the connection and pushes the camera
 * back. It then creates the player once and keeps it across scene loads, or in later scenes
 * re-announces its items and weapons. The player is registered with the unit manager under this
 * client's index and moved to SpawnPosition.
 */
using System.Collections;
using SCBInput;
using UnitSpawn;
using UnityEngine;

public class InitTest : MonoBehaviour
{
    public string RoomName = "";
    public bool DisablePlayerByDefault { get; set; }
    public GameObject PlayerPreb;
    public static GameObject Player { get; private set; }
    public static SCBUtility.PlayerStats PlayerData { get; set; }
    public Vector2 SpawnPosition;

    public bool PlayerInCave;

    public Color PointLight = new Color(1.0f, 1.0f, 0.22f);
    public float LightIntensity = 2.5f;

    [SerializeField]
    private Texture2D cursor;

    private IEnumerator Start()
    {
        if (string.IsNullOrEmpty(this.RoomName))
        {
            // Random.Range with ints excludes the top value, so names run from Room0 to Room9999.
            this.RoomName = string.Format("Room{0}", UnityEngine.Random.Range(0, 10000));
        }

        Mivador.Singleton<GameNetWorkMgr>.shared.ConnectNetwork(this.RoomName);

        while (!Mivador.Singleton<GameNetWorkMgr>.shared.IsConnected)
            yield return null;

        Mivador.Singleton<GameNetWorkMgr>.shared.MaxPlayerCount = 16;

        Camera camera_ = Camera.main;

        var camera_Pos = camera_.transform.position;
        // Example: far 1000 and near 0.3 put the camera at z = 5 - 999.7 = -994.7.
        camera_Pos.z = 5.0f - (camera_.farClipPlane - camera_.nearClipPlane);
        camera_.transform.position = camera_Pos;

        // Player is static and survives scene loads, so only the first InitTest to run creates it,
        // and later ones reuse it.
        if (Player == null)
        {
            Player = Instantiate(PlayerPreb);
            Player.name = PlayerPreb.name;
            var playerController = Player.GetComponent<SeldaVan.UnitController>();

            if (PlayerData != null)
            {
                PlayerData.Load(playerController);
                // Cleared so the saved stats go to this one new player only.
                PlayerData = null;
            }

            DontDestroyOnLoad(Player);
            Shader.WarmupAllShaders();

            Mivador.Singleton<InputMgr>.shared.RegisterEvents(cursor);
        }
        else
        {
            var playerController = Player.GetComponent<SeldaVan.UnitController>();
            Mivador.Share<Mivador.MessageCenter>.shared.SendMessage("SYSTEM_PLAYER_INIT_ITEM", playerController.Items, null);
            Mivador.Share<Mivador.MessageCenter>.shared.SendMessage("SYSTEM_PLAYER_INIT_WEAPON", playerController.Weapons, null);
        }

        Player.SetActive(!DisablePlayerByDefault);
        StartCoroutine(CoSetupLight());

        Mivador.Singleton<UnitMgr>.shared.AddUnitToDict(Mivador.Singleton<GameNetWorkMgr>.shared.ClientIndex, Player);
        Player.transform.position = this.SpawnPosition;
        Player.GetComponent<SeldaVan.UnitController>().UnitInstanceID = Mivador.Singleton<GameNetWorkMgr>.shared.ClientIndex;
    }

    private IEnumerator CoSetupLight()
    {
        //禁用默认的2dLight.
        var pl = Player.GetComponentInChildren<PlayerLightController>();
        if (pl)
            Destroy(pl);
        yield break;
    }

    private void OnDestroy()
    {
        Mivador.Singleton<MivadorLightMgr>.shared.Clear();
    }

    private void OnApplicationQuit()
    {
        Mivador.Singleton<GameNetWorkMgr>.shared.MaxPlayerCount = 0;
    }

    /// <summary>
    /// Swaps the player for a new instance of prefab at the same position, kept across loads and
    /// registered again under the same client index. Destroy removes the old object at the end of
    /// the frame.
    /// </summary>
    public void ReplacePlayer(GameObject prefab)
    {
        Vector3 POS = Player.transform.position;
        Destroy(Player);
        Player = Instantiate(prefab);
        Player.transform.position = POS;
        DontDestroyOnLoad(Player);
        var ctrl = Player.GetComponent<SeldaVan.UnitController>();
        if (ctrl)
        {
            ctrl.UnitInstanceID = Mivador.Singleton<GameNetWorkMgr>.shared.ClientIndex;
        }
        Mivador.Singleton<UnitMgr>.shared.AddUnitToDict(Mivador.Singleton<GameNetWorkMgr>.shared.ClientIndex, Player);
    }
}
