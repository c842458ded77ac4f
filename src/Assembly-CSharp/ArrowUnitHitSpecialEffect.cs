/*
 * Supplies the arrow hit effect by returning the inherited PrefabSpecialEffect, ignoring the
 * source, the target and the hit.
 */
using UnityEngine;

public class ArrowUnitHitSpecialEffect : UnitHitBloodEffect
{
    [SerializeField]
    private GameObject HeavyHitPrefab; 

    public override GameObject SpecialEffect(SeldaVan.UnitController source, SeldaVan.UnitController target, SeldaVan.UnitHit hit)
    {
        return PrefabSpecialEffect;
    }
}
