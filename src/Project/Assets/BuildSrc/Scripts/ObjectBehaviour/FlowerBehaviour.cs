/*
 * Puts a flower's behavior tree into state 3 when a player offence collider touches it, and
 * removes itself when the tree or its 'index' variable is missing.
 */
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

public class FlowerBehaviour : MonoBehaviour
{
    private BehaviorDesigner.Runtime.BehaviorTree _bt;

    void Awake()
    {
        _bt = GetComponent<BehaviorDesigner.Runtime.BehaviorTree>();

        if (_bt == null || _bt.GetVariable("index") == null)
        {
            Destroy(this);
            return;
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("PlayerUnitOffence"))
        {
            _bt.GetVariable("index").SetValue(3);
            _bt.Start();

            // Removing the component after the first hit makes the flower react only once.
            Destroy(this);
        }
    }
}
