/*
 * Sets the boolean AI variable VariableName on the parent UnitBehaviorTreeMsgCenter: true when a
 * player defence collider enters this trigger and false when one exits. Other layers are ignored,
 * and the parent component must exist.
 */
using SeldaVan;
using UnityEngine;

public class CollisionDetectionForBehaviourDesigner : MonoBehaviour
{
    public string VariableName;

    private UnitBehaviorTreeMsgCenter _center;

    private void Awake()
    {
        _center = GetComponentInParent<UnitBehaviorTreeMsgCenter>();
    }
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.layer != LayerMask.NameToLayer("PlayerUnitDefence"))
        {
            return;
        }

        _center.SetAIValue(VariableName, true);
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.layer != LayerMask.NameToLayer("PlayerUnitDefence"))
        {
            return;
        }

        _center.SetAIValue(VariableName, false);
    }
}
