/*
 * On hit, adds SupplyCount energy to the unit, capped at MaxEnergyCount.
 */
using UnityEngine;
public class EnergySupply : MonoBehaviour, ISupply
{
    public int SupplyCount = 1;
    public void OnHit(SeldaVan.UnitController uc)
    {
        uc.CurEnergyCount = Mathf.Min(uc.CurEnergyCount + SupplyCount, uc.MaxEnergyCount);
    }
}
