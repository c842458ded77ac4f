/*
 * When two objects carrying this component overlap, only the one created later acts: it zeroes the
 * HP of the unit that owns the other object and asks that unit's StoneHit to break the stone.
 */
using UnityEngine;
using SeldaVan;

public class RobotQStoneDestroyPre : MonoBehaviour
{
    static int s_index;
    int _index;
    void Awake()
    {
        _index = s_index++;
    }
    void OnTriggerEnter2D(Collider2D collision)
    {
        var pre = collision.gameObject.GetComponent<RobotQStoneDestroyPre>();
        if (pre == null) return;
        // Indices come from creation order. With this object at 5 and the other at 3 it proceeds,
        // while the one at 3 returns, so a pair is handled only once.
        if (pre._index > _index) return;

        var uc = collision.GetComponentInParent<UnitController>();
        if (uc != null)
        {
            var hit = uc.GetComponentInChildren<StoneHit>();
            if (hit != null)
            {
                uc.CurrentHP = 0;
                hit.TryToBreakStone(gameObject);

                uc.MurdererAction = "RobotQStone";
            }
        }
    }
}
