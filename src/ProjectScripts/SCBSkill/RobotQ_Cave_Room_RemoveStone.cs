/*
 * Destroys the whole unit that owns any RobotQStoneDestroyPre collider entering this trigger.
 * Every other collider is ignored.
 */
using UnityEngine;
using SeldaVan;

public class RobotQ_Cave_Room_RemoveStone : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D collision)
    {
        var hit = collision.GetComponent<RobotQStoneDestroyPre>();
        if (hit != null)
        {
            var uc = hit.GetComponentInParent<UnitController>();
            if (uc != null)
            {
                Destroy(uc.gameObject);
            }
        }
    }
}
