/*
 * Asset mapping weapon category names to knockback forces, with one table for unit deaths and one
 * for ordinary attacks.
 */
using System;
using UnityEngine;

namespace SeldaVan
{
public class KnockBackConfig : ScriptableObject
{
    [Header("单位死亡时的击退力量")]
    public KnockBackPerWeaponCategory[] Items;

    [Header("普通攻击时的击退力量")]
    public KnockBackPerWeaponCategory[] WeakForces;

    [Serializable]
    public class KnockBackPerWeaponCategory
    {
        public string WeaponCategory;
        public float Force;
    }
}
}
