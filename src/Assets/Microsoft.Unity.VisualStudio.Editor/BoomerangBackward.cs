/*
 * Trigger on a returning boomerang that resolves the catch when its thrower touches it. A live
 * PickupBoomerang item regains one charge, has its cooldown reset and refunds energy; otherwise a
 * fresh pickup is spawned and dropped to the unit. In either case the boomerang is removed
 * afterwards.
 */
using UnityEngine;

namespace NorviLor
{
    public class BoomerangBackward : MonoBehaviour
    {
        [Header("回收接住回旋镖特效")] public GameObject CatchEffect;

        [SerializeField] private PickupBoomerang prefab;

        private bool dealed = false;
        void OnTriggerEnter2D(Collider2D other)
        {
            // Handles the catch once, even if more of the thrower's colliders enter the trigger.
            if (dealed) { return; }
            var unit = other.GetComponentInParent<SeldaVan.UnitController>();
            var boomerang = GetComponentInParent<Boomerang>();
            if (boomerang.Thrower == unit && boomerang.Thrower != null)
            {
                dealed = true;
                var bo = boomerang.TheItem as PickupBoomerang;
                var pBo = bo;
                if (bo != null && pBo != null && pBo.gameObject)
                {
                    boomerang.TheItem.Count += 1;
                    boomerang.TheItem.ResetCD();
                    // The energy refund is capped: 3 current plus 2 with a maximum of 4 leaves 4.
                    boomerang.Thrower.CurEnergyCount = Mathf.Min(boomerang.Thrower.CurEnergyCount + boomerang.TheItem.EnergyCount, boomerang.Thrower.MaxEnergyCount);
                    if (CatchEffect != null)
                        GameObject.Instantiate(CatchEffect).transform.position = boomerang.Thrower.transform.position;
                }
                else
                {
                    var bonus = GameObject.Instantiate(prefab, unit.transform.position, Quaternion.identity);
                    unit.Items.Drop(bonus, 1);
                }
                boomerang.RemoveGameobject(false);
            }
        }
    }
}
