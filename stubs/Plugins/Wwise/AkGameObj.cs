// Stand-in for Wwise's AkGameObj, the component that registers a game object with the sound engine.
using UnityEngine;

/// <summary>
/// Empty: nothing registers with Wwise here.
/// </summary>
public class AkGameObj : MonoBehaviour { }
