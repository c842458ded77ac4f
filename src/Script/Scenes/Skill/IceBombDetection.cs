/*
 * Restarts a behaviour tree's wait from zero when an enemy unit enters this trigger: a collider
 * with UnitHit on the EnemyUnit or EnemyUnitDefence layer sets WaitTime to 0 and enables BT.
 */
using BehaviorDesigner.Runtime;
using SeldaVan;
using NorviLor;
using UnityEngine;

public class IceBombDetection : MonoBehaviour
{
    public BehaviorTree BT;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.GetComponent<UnitHit>())
        {
            int mask1 = LayerMask.GetMask("EnemyUnit", "EnemyUnitDefence");
            if ((1 << collision.gameObject.layer & mask1) != 0)
            {
                ResetTimer();
            }
        }
    }

    private void ResetTimer()
    {
        BT.GetVariable("WaitTime").SetValue(0f);
        // 重启行为树，这样做是为了避免行为树计时，如果复活又遇冰雹则不再重新计时
        BT.enabled = true;
    }
}
