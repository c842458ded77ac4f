/*
 * Connects the game to the Nanolink client. Incoming messages go to ActionDispatcher along with
 * the sender index. When a peer resyncs, the local player's creation data is sent again.
 * Disconnect callbacks log a message chosen from the error code. drawGUI builds a connection
 * readout from the client's mode, status, ids, latency and traffic statistics. It uses Unity's
 * immediate-mode GUI, so it has to be called during an OnGUI pass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mivador;
using Nanolink;

public class GameClient : NanoClient
{
    public int GetInt(string name)
    {
        return getInt(name, -1);
    }

    public string GetString(string name)
    {
        return getString(name);
    }

    public string GetStatus()
    {
        return getStatus();
    }

    public void Config(string name, string value)
    {
        config(name, value);
    }

    protected override void onMessage(byte[] data, byte fromIndex)
    {
        ActionDispatcher.shared.Dispatch(data,fromIndex);
    }

    protected override void onResync(byte fromIndex)
    {
        // A resync raised from this client's own index is ignored; the byte index is widened to
        // int for the comparison.
        if (GameNetWorkMgr.shared.ClientIndex == fromIndex)
        {
            return;
        }
        
        // The local unit must exist in UnitMgr under the local client index and carry a
        // UnitController, or this line throws.
        var controller = UnitSpawn.UnitMgr.shared.GetUnit(GameNetWorkMgr.shared.ClientIndex).GetComponent<SeldaVan.UnitController>();
        // This carries the same creation fields that GameNetWorkPlayerSyncServer sends at start,
        // so the resyncing peer can rebuild this player at its current position and scale.
        var message = new GameAction_0002_CreatePlayer();
        message.Properties.UnitTypeID = controller.gameObject.name;
        message.Properties.UnitInstanceID = controller.UnitInstanceID;
        message.Properties.Position = (Vector3_Proto)controller.transform.position;
        message.Properties.LocalScale = (Vector3_Proto)controller.transform.localScale;
        message.Send();
    }
    protected override void onStatusChanged(String newStatus, String oldStatus)
    {
        Debug.Log("status is changed from " + oldStatus + " to " + newStatus);
    }

    protected override void onConnected()
    {
    }

    protected override void onDisconnected(int error)
    {
        // Only codes 0 and 501 are logged; any other code passes without output.
        switch (error)
        {
            case 0:
                if (disconnectedBySelf)
                {
                    Debug.Log("主动断开");
                }
                else
                {
                    Debug.Log("对方断开");
                }
                break;
            case 501:
                // On a timeout, a last-time below 2000 logs the first message. A missing value
                // returns the default -2, which also takes that branch.
                if (getInt("last-time", -2) < 2000)
                {
                    Debug.Log("超时断开, 可能是对方原因");
                }
                else
                {
                    Debug.Log("超时断开, 可能是己方原因");
                }
                break;
        }
    }

    protected override void onPlayer(byte clientIndex, string e)
    {
    }

    public void drawGUI()
    {
        // Mode 0 draws nothing. Mode 3 gets the room layout and any other mode gets the peer
        // layout.
        int mode = getInt("mode", -1);
        if (mode == 0 /* NONE */)
        {
            return;
        }
        GUIStyle style = new GUIStyle();
        style.normal.textColor = Color.white;
        style.fontSize = 32;
        
        // For example, a raw 80000 becomes 80 and is halved to 40 outside mode 3. A missing value
        // gives -0.001, which the check at the bottom shows as a blank latency.
        float latency = getInt("latency", -1) / 1000f;
        string status = getStatus();
        if (status == "connected")
        {
            if (getInt("is-master", -1) == 1)
            {
                status += ", 主场";
            }
            else
            {
                status += ", 客场";
            }
        }
        string target = getString("target-id");
        // An id longer than 8 characters keeps only its last 8, so a 12-character id keeps
        // characters 4 to 11.
        if (target.Length > 8)
        {
            target = target.Substring(target.Length - 8);
        }
        string deviceId = getString("client-id");
        if (deviceId.Length > 8)
        {
            deviceId = deviceId.Substring(deviceId.Length - 8);
        }
        string stats = getString("stats");
        Dictionary<string, string> stat = new Dictionary<string, string>();
        // Each line is read as key=value. Lines without '=' are dropped, the value is cut at a
        // second '=', and a repeated key makes Add throw.
        foreach (String x in stats.Split('\n'))
        {
            string[] kv = x.Split('=');
            if (kv.Length > 1)
            {
                stat.Add(kv[0], kv[1]);
            }
        }
        string labelMo = "";
        string labelMp = "";
        string labelSend = "";
        string labelRecv = "";
        // These lookups require the send keys, and the recv keys outside mode 3, to be present in
        // stats; a missing key throws KeyNotFoundException.
        labelSend = "发送:  " + stat["send.task.index"] + "次/ " + stat["send.task.bytes"] + "字节/ " + stat["send.total.bytes"] + "字节";
        if (mode == 3 /* SERVER */)
        {
            labelMo = "房间: " + target;
            labelMp = ", 当前人数: " + getInt("players", 5000);
        }
        else
        {
            labelMo = "对方: " + target;
            latency /= 2;
            labelRecv = ", 接收: " + stat["recv.task.index"] + "次/ " + stat["recv.task.bytes"] + "字节/ " + stat["recv.total.bytes"] + "字节";
        }
        GUI.Label(new Rect(40, 140, 200, 200), "状态: " + status + labelMp, style);
        GUI.Label(new Rect(40, 180, 200, 200), "" + labelMo + ", 设备: " + deviceId, style);
        if (latency >= 0)
        {
            GUI.Label(new Rect(40, 220, 200, 200), "时延: " + latency + " ms", style);
        }
        else
        {
            GUI.Label(new Rect(40, 220, 200, 200), "时延: ", style);
        }
        GUI.Label(new Rect(40, 260, 200, 200), "" + labelSend + labelRecv, style);
    }
}
