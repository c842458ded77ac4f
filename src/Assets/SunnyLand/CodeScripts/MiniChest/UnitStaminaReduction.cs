/*
 * Marsh trigger zone that adds entering units to a static "IncreaseStamina" SharedUnitProp shared
 * by all instances, reusing the UnitMoveSpeedReduction callback. Units are removed on exit or when
 * the zone is destroyed. With dragToCenter set, units that stay inside are pulled toward the
 * centre of this collider's bounds on each physics step.
 */
using System.Collections.Generic;
using SeldaVan;
using LORVIRAUtility;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class UnitStaminaReduction : Marsh
{
    private static SharedUnitProp prop;

    [SerializeField]
    private bool dragToCenter;
    private Collider2D collider;

    static UnitStaminaReduction()
    {
        prop = new SharedUnitProp("IncreaseStamina", 0);
    }

    void Awake()
    {
        collider = GetComponent<Collider2D>();
    }

    protected override void OnTriggerEnter2D(Collider2D other)
    {
        if (!IsValid(other)) return;

        prop.Add(other, this, UnitMoveSpeedReduction);
    }

    protected override void OnTriggerExit2D(Collider2D other)
    {
        if (!IsValid(other)) return;

        prop.Remove(other, this);
    }

    void OnTriggerStay2D(Collider2D other)
    {
        if (!dragToCenter || !IsValid(other))
            return;

        var unit = other.GetComponentInParent<UnitController>();
        var vec = collider.bounds.center - other.transform.position;
        // Stops once the unit is within about 0.03 units of the centre, the square root of 0.001.
        // This keeps a near-zero vector from being normalised and the unit from jittering across
        // the centre.
        if (((Vector2)vec).sqrMagnitude < 0.001f) return;
        // The step is a unit vector times deltaTime, so the pull speed is one world unit per
        // second at any distance.
        unit.RigidBodyMove(vec.normalized * Time.deltaTime, true);
    }

    void OnDestroy()
    {
        prop.Remove(this);
    }
}
