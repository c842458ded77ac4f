/*
 * Carries one inspector flag for suppressing the chest-open effect.
 */
using UnityEngine;

public class ChestOpenConfig : MonoBehaviour
{
    [Header("Do no display chest open effect")]
    public bool NoChestOpenEffect;
}
