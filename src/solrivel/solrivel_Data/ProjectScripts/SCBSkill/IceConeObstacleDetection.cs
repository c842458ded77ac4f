/*
 * Forwards every trigger to IceCone. For solid colliders that are neither the Player nor named
 * FreezeObstacle, it also sets Hit and zeroes the unit's movement direction.
 */
using UnityEngine;

public class IceConeObstacleDetection : MonoBehaviour
{
    public IceCone IC;

    void OnTriggerEnter2D(Collider2D other)
    {
        if (IC != null)
        {
            IC.OnTriggerEnter2D(other);
        }
        if (other.isTrigger) return;
        if (other.gameObject.tag == "Player") return;
        if (other.gameObject.name == "FreezeObstacle") return;

        var bt = GetComponentInParent<BehaviorDesigner.Runtime.BehaviorTree>();
        if (bt == null)return;

        bt.SetVariableValue("Hit", true);
        GetComponentInParent<SeldaVan.UnitController>().UnitMovementDirection = Vector3.zero;
    }
}
