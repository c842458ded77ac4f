/*
 * A solid collider on the Default layer stops the parent unit: it sets the behavior tree's Hit
 * variable and zeroes the unit's movement direction.
 */
using UnityEngine;
using SeldaVan;
using BehaviorDesigner.Runtime;

public class ObstacleDetection : MonoBehaviour
{
    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.isTrigger || other.gameObject.layer != LayerMask.NameToLayer("Default"))
        {
            return;
        }

        var bt = GetComponentInParent<BehaviorTree>();
        if (bt == null) return;

        bt.SetVariableValue("Hit", true);
        GetComponentInParent<UnitController>().UnitMovementDirection = Vector3.zero;
    }
}
