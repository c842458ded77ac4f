/*
 * Drop table for a defeated unit. When asked, it spawns a random number of gold coin and energy
 * items, each aimed at the unit at index 0 of UnitMgr, and can collect the spawned objects into a
 * list.
 */
using SeldaVan;
using SCBUtility;
using UnitSpawn;
using Mivador;
using UnityEngine;
using Random = UnityEngine.Random;

public class UnitBaseItemDrop : ItemDropBase, IItemDrop
{
    [Header("whether dropping gold coins after unit died")]
    public bool GoldCoin = false;
    public Vector2Int GoldCoinCount = new Vector2Int();
    [Header("drop energy(力比多)")]
    public bool Energy = true;
    public Vector2Int EnergyCount = new Vector2Int(2, 4);

    private void Awake()
    {
    }

    private void Start()
    {
    }

    private bool DropItem(string path, UnitController ucTriggering
      ,UnitController ucTarget, int count, System.Collections.Generic.List<GameObject> drops = null)
    {
        GameObject tempPlayerBase = UnitMgr.shared.GetUnit(0);
        if (!tempPlayerBase)
        {
            return false;
        }
        // The caller's target is replaced by the UnitController under that unit, so the ucTarget
        // passed in has no effect.
        ucTarget = tempPlayerBase.GetComponentInChildren<UnitController>();

        for (int i = 0; i < count; ++i)
        {
            GameObject dropItem = CreateDropItem(path, ucTriggering, ucTarget);
            drops?.Add(dropItem);
        }
        return true;
    }

    public bool DropItem(UnitController ucTriggering
                          , UnitController ucTarget,
                          System.Collections.Generic.List<GameObject> drops = null)
    {
        // Random.Range with int bounds excludes the maximum, hence the +1. EnergyCount (2, 4)
        // yields 2, 3 or 4 items.
        if (GoldCoin)
            DropItem("ItemDropAfterUnitDeath/GoldIcon", ucTriggering
                                                        , ucTarget
                                                        ,Random.Range(GoldCoinCount.x, GoldCoinCount.y + 1), drops);
        if (Energy)
            DropItem("ItemDropAfterUnitDeath/Energy", ucTriggering
                                                        , ucTarget
                                                        ,Random.Range(EnergyCount.x, EnergyCount.y + 1), drops);

        // Reports true even when a drop was skipped because there was no unit at index 0.
        return true;
    }
}
