/*
 * Holds the game-wide network singleton: connection settings, mode and status enums, a millisecond
 * clock that counts from level load, and scheduling of callbacks at a clock time. ExecuteAtTime
 * runs a callback at once if its time has already passed. Otherwise it hands the callback to a
 * coroutine on CoroutineUtil that checks the clock every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mivador;
using Nanolink;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class GameNetWorkMgr : Singleton<GameNetWorkMgr>
{
    private GameNetWorkMgr()
    {
    }
    
    protected override void InitDataAfterInstance()
    {

    }
    
    public bool Send(byte[] content, byte strength = 255)
    {
        return true;
    }
    
    public void ConnectNetwork(String room)
    {

    }

    public void DisConnect()
    {

    }
    
    public void Config(string name, string value)
    {

    }

    public enum ConnectionModeEnum
    {
        Replay = 0,
        SinglePlayer = 1,
        TwoPlayers = 2,
        ThreePlayersAndMore = 3,
    }

    public enum ConnectionStatusEnum
    {
        Unknown = 0,
        Init = 1,
        Matching = 2,
        Connecting = 3,
        Connected = 4,
        Disconnect = 5,
    }
    #region properties
    public int MaxPlayerCount { set { } }
    public bool IsMaster { get { return true; } }
    public int ClientIndex { get { return 0; } }
    public int MasterIndex { get { return 0; } }

    public bool IsConnected { get { return true; } }
    public bool IsLan { get; protected set; }

    /// <summary>
    /// The value is truncated to whole milliseconds, so 2.3456 s gives 2345. It restarts at every
    /// scene load.
    /// </summary>
    public int TimeSinceStart { get { return (int)(Time.timeSinceLevelLoad * 1000); } }
    public int Latency { get { return 0; } }
    public int SuggestExecuteTime { get { return 0; } }

    public void ExecuteAtTime(int time, Action theCallBack)
    {
        // If the time has already been reached, the callback runs synchronously before this call
        // returns.
        if (TimeSinceStart >= time)
        {
            theCallBack();
            return;
        }
        CoroutineUtil.shared.StartCoroutine(_ExecuteAtTimeCoroutine(time, theCallBack));
    }

    /// <summary>
    /// The clock is checked once per frame, so the callback can fire up to a frame late. Nothing
    /// cancels the wait. Because the clock restarts on level load, a target set before a load waits
    /// for the new level's clock to reach it.
    /// </summary>
    IEnumerator _ExecuteAtTimeCoroutine(int time, Action theCallBack)
    {
        while (true)
        {
            if (TimeSinceStart >= time)
            {
                theCallBack();
                break;
            }
            yield return null;
        }
    }

    public ConnectionStatusEnum ConnectionStatus
    {
        get { return ConnectionStatusEnum.Connected; }
    }

    #endregion

    System.Collections.IEnumerator UpdateCoroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.03f); // every 30ms to do update
        }
    }
}
