/*
 * Fires Count PrefabSkill instances from this position, Interval seconds apart, each locked onto
 * the current target, then destroys itself. When no target is available it waits an interval
 * without counting a shot, so it keeps waiting until a target appears.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SeldaVan;

public class ItemSkill_GPS : MonoBehaviour
{
    public GameObject PrefabSkill;
    public float WaitSeconds = 1f;
    public float Interval = .5f;
    public int Count = 8;
    private UnitController _target;

    IEnumerator Start()
    {
        SelectTarget();
        if (WaitSeconds > 0)
            yield return new WaitForSeconds(WaitSeconds);
        for (int i = 0; i < Count;)
        {
            if (!SelectTarget()) {yield return new WaitForSeconds(Interval); continue;}

            var go = Instantiate(PrefabSkill);
            go.transform.position = transform.position;
            go.GetComponent<UnitLockDamage>().TargetUC = _target;
            yield return new WaitForSeconds(Interval);
            ++i;
        }
        Destroy(gameObject);
    }

    bool SelectTarget()
    {
        // Keeps a live target. Otherwise it takes the first entry from the sibling
        // ITargetSelector.
        if (_target != null && _target.Alive)return true;
        _target = null;
        var tmp = GetComponent<ITargetSelector>().Targets;
        if (tmp.Count == 0) return false;
        _target = tmp[0];
        return true;
    }
}
