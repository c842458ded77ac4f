/*
 * Any collider that carries a SupplyHit and enters the trigger is told it is under attack by this
 * object.
 */
using UnityEngine;

namespace NorviLor
{
    [RequireComponent(typeof(Utility_BuffBase))]
    public class SoakFood : MonoBehaviour
    {
        private void OnTriggerEnter2D(Collider2D collision)
        {
            var supply = collision.GetComponent<SeldaVan.SupplyHit>();
            if (supply)
                supply.UnderAttack(gameObject);
        }
    }
}
