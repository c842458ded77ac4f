/*
 * Switches LightMgr to day or night, as the Day flag says, when a PlayerUnit-layer collider enters
 * this trigger. Leaving the trigger changes nothing.
 */
using UnityEngine;

public class LightTrigger : MonoBehaviour {
    public bool Day;

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.layer != LayerMask.NameToLayer("PlayerUnit"))
            return;

        if (Day)
        {
            LightMgr.current.Day();
        }
        else
        {
            LightMgr.current.Night();
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        int layer = other.gameObject.layer;
        int player = LayerMask.NameToLayer("PlayerUnit");
    }
}
