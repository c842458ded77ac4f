/*
 * Holds whether a unit stands on ground or in water; the step-effect components read it on each
 * step event.
 */
using UnityEngine;



public class PlayerGroundState : MonoBehaviour {

    public GroundState groundState;

    public enum GroundState {
        Ground,
        Water
    }
}
