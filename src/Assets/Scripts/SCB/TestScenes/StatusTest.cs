/*
 * Once connected, each frame shows in two UI texts whether this client is master and the master's
 * index.
 */
using Mivador;
using UnityEngine;
using UnityEngine.UI;

public class StatusTest : MonoBehaviour
{
    public Text master;
    public Text masterIndex;

    void Start()
    {
    }

    void Update()
    {
        if (!GameNetWorkMgr.shared.IsConnected)
            return;

        master.text = GameNetWorkMgr.shared.IsMaster ? "Master" : "Client";
        masterIndex.text = GameNetWorkMgr.shared.MasterIndex.ToString();
    }
}
