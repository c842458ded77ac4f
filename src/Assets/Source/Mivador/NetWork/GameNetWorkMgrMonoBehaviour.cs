/*
 * Creates the game's network client on Start, initializes and connects the Nanolink library, and
 * then pumps the client once per physics step.
 */
using Mivador;
using Nanolink;
using UnityEngine;

public class GameNetWorkMgrMonoBehaviour : CurrentBaseT<GameNetWorkMgrMonoBehaviour>
{
    GameClient _client;
    void Start()
    {
        _client = new GameClient();
        NanoClient.init("YOUR_APP_ID", ServerMode.NONE);
        NanoClient.config("time-machine", "false");
        NanoClient.connect("", 15000);
    }

    void FixedUpdate()
    {
        if (_client == null)
        {
            return;
        }
        _client.doUpdate();
    }
}
