/*
 * Pauses game time at the maximum pause level while the Steam overlay is open and unpauses it when
 * the overlay closes. The overlay callback is registered in Start only if Steam has initialized by
 * then.
 */
using UnityEngine;
using System.Collections;
using Steamworks;

namespace Steamworks
{
    public class SteamOverlay : MonoBehaviour
    {

        Callback<GameOverlayActivated_t> overlayActivated;
        
    	IEnumerator Start () 
        {
    		if (SteamManager.Initialized)
    		{
    	        overlayActivated = Callback<GameOverlayActivated_t>.Create(OnOverlayActivated);
    	    }
            yield break;
    	}
        void OnOverlayActivated(GameOverlayActivated_t ev)
        {
            if (ev.m_bActive != 0)
            {
                TimeUtil.Pause(PauseLevel.Max);
            }
            else
            {
                TimeUtil.Unpause(PauseLevel.Max);
            }
        }
    }
}
