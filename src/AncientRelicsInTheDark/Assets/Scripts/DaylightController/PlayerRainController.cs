/*
 * Turns the assigned rain object on or off, and does nothing when none is assigned.
 */
using UnityEngine;

public class PlayerRainController : MonoBehaviour
{

    public GameObject rainObj;

    public void SetRainState(bool state)
    {
        if (rainObj != null)
        {
            rainObj.SetActive(state);
        }
    }
}
