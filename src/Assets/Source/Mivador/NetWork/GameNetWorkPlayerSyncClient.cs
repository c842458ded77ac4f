/*
 * Replays a remote player's movement from timestamped position samples. SetNewPos queues samples,
 * and once two are waiting, sync aligns a local clock to the first sample. Update then
 * interpolates between the last passed sample and the next one. When the samples run out or stop
 * advancing, the object snaps to the newest one and waits for two more.
 */
using System.Collections;
using System.Collections.Generic;
using Mivador;
using UnityEngine;

public class GameNetWorkPlayerSyncClient : MonoBehaviour
{
    bool _sync = false;
    int _timerOffset = 0;
    GameAction_0003_PlayerPosSync _last;
    Queue<GameAction_0003_PlayerPosSync> _cache = new Queue<GameAction_0003_PlayerPosSync>();
    
    private void Awake()
    {
        
    }
    void Start()
    {
	    
    }
    
    void Update()
    {
        int now = GameNetWorkMgr.shared.TimeSinceStart + _timerOffset;
        if (!_sync)
        {
            return;
        }
        if (_cache.Count <= 0)
        {
            _sync = false;
            return;
        }
        var next = _cache.Peek();
        // Every sample whose time has passed is dropped, and the newest of them stays in _last. If
        // the queue empties, next still points at that same sample.
        while ((next.Time < now) &&(_cache.Count > 0))
        {
            _last = _cache.Dequeue();
            if (_cache.Count > 0) next = _cache.Peek();
        }
        if ((next.Time >= now) && (next.Time > _last.Time))
        {
            // For example, _last at 5000, next at 5100 and now at 5030 give 0.3. percent reaches 1
            // only when now equals next.Time.
            float percent = (now - _last.Time) * 1.0f / ((next.Time - _last.Time) * 1.0f);
            transform.position = Vector3.Lerp((Vector3)_last.pos, (Vector3)next.pos, percent);

            if (percent >= 1.0f)
            {
                if (_cache.Count > 0)
                {
                    Logging.Log("next data");
                    _last = _cache.Dequeue();
                }
            }
        }
        else
        {
            // This branch runs when every sample has passed or next is not later than _last: snap,
            // stop syncing and clear the queue.
            transform.position = new Vector3(((Vector3)next.pos).x, ((Vector3)next.pos).y, ((Vector3)next.pos).z);
            _last = next;
            _sync = false;
            _cache.Clear();
        }
    }

    public void SetNewPos(Vector3 pos, int time)
    {
        GameAction_0003_PlayerPosSync nextdata = new GameAction_0003_PlayerPosSync();
        nextdata.pos = (Vector3_Proto)pos;
        nextdata.Time = time;
        
        _cache.Enqueue(nextdata);
        if ((!_sync) && (_cache.Count >= 2))
        {
            Logging.Log("Begin to sync");
            _sync = true;
            _last = _cache.Dequeue();
            // The offset makes now equal the first sample's time at this moment; a sample at 5000
            // arriving at local time 3000 gives 2000.
            _timerOffset = _last.Time - GameNetWorkMgr.shared.TimeSinceStart;
            transform.position = (Vector3)_last.pos;
        }
    }
    
    public void Clear()
    {
        // Only the newest sample is kept, so a single further SetNewPos restarts sync from it.
        while (_cache.Count > 1)
        {
            _last = _cache.Dequeue();
        }
        _sync = false;
    }
}
