/*
 * Declares a weapon type that adds nothing to WeaponBase's behaviour.
 */
using UnityEngine;
using SeldaVan;

namespace NorviLor
{
    public class WeaponGreatSword : WeaponBase
    {
    }
}
