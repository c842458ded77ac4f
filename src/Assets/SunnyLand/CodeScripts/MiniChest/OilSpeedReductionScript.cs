/*
 * Marsh trigger zone that adds entering units to a static "IncreaseMoveSpeed" SharedUnitProp with
 * the UnitMoveSpeedReduction callback. All instances share that prop. Units are removed on exit,
 * or all at once when the zone is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using SeldaVan;
using LORVIRAUtility;

public class OilSpeedReduction : Marsh
{
    [SerializeField]
    private float delay;

    private static SharedUnitProp prop;

    static OilSpeedReduction()
    {
        prop = new SharedUnitProp("IncreaseMoveSpeed", 0);
    }

    protected override void OnTriggerEnter2D(Collider2D other)
    {
        if (!IsValid(other)) return;

        // Delay lives on the shared static prop, so the delay of the zone entered last replaces
        // any other zone's value.
        prop.Delay = this.delay;
        prop.Add(other, this, UnitMoveSpeedReduction);
    }

    protected override void OnTriggerExit2D(Collider2D other)
    {
        if (!IsValid(other)) return;

        prop.Remove(other, this);
    }

    void OnDestroy()
    {
        prop.Remove(this);
    }
}
