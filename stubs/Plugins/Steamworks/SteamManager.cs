// Stand-in for Steamworks.NET's SteamManager script: Steam is not running here, so it never initializes
// and the game takes its own non-Steam paths.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    public static bool Initialized { get { return false; } }
}
