/*
 * Holds the unit that a spawned drop item is meant for.
 */
using UnityEngine;
using SeldaVan;

public class UnitBaseItemDropTargetInfo : MonoBehaviour
{
    public UnitController UCTarget;
}
