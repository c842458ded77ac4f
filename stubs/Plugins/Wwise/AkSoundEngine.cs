// Stand-in for Wwise's AkSoundEngine: a sound device that accepts the game's calls. Posted events are
// given playing ids and kept in a log a host or test can read; nothing is heard.
using System.Collections.Generic;
using UnityEngine;

public enum AKRESULT { AK_Success = 1, AK_Fail = 2 }

public enum AkCurveInterpolation { AkCurveInterpolation_Linear = 4 }

public static class AkSoundEngine
{
    static uint s_NextPlayingId;

    static AkSoundEngine() { Engine.ResetHooks += () => { Posted.Clear(); RTPCValues.Clear(); }; }

    /// Host: the events posted so far (name and game object), oldest first.
    public static readonly List<(string eventName, GameObject gameObject)> Posted = new List<(string, GameObject)>();
    /// Host: the last value set for each game parameter.
    public static readonly Dictionary<string, float> RTPCValues = new Dictionary<string, float>();

    public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID)
    {
        if (string.IsNullOrEmpty(in_pszEventName)) return 0;
        Posted.Add((in_pszEventName, in_gameObjectID));
        return ++s_NextPlayingId;
    }

    public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value)
    {
        RTPCValues[in_pszRtpcName] = in_value;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetObjectPosition(GameObject gameObject, Vector3 position, Vector3 forward, Vector3 up) { return AKRESULT.AK_Success; }
}
