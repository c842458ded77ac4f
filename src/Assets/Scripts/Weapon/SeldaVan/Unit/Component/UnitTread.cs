/*
 * Slows a unit while its tread touches oil. Touching a collider tagged Oil on the Destructible
 * layer adds a -50% IncreaseMoveSpeed boost to the parent UnitController, and leaving it removes
 * the boost.
 */
using UnityEngine;


namespace SeldaVan
{
    public class UnitTread : MonoBehaviour
    {
        /// <summary>
        /// Looked up once and shared by all instances.
        /// </summary>
        private static int layerOil = -1;
        private const float SlowPercent = -0.5f;

        private UnitController uc = null;
        private UnitPropBoost boost = null;

        private void Awake()
        {
            if (layerOil < 0) {
                layerOil = LayerMask.NameToLayer("Destructible");
            }
            // The boost is keyed by this component's instance ID, so each tread adds at most one
            // copy and removes only its own.
            boost = new UnitPropBoost { Id = this.GetInstanceID(), Value = SlowPercent };
            uc = GetComponentInParent<UnitController>();
        }

        private void OnTriggerStay2D(Collider2D collision)
        {
            if (!uc)
                return;

            if (!collision.gameObject.CompareTag("Oil") || collision.gameObject.layer != layerOil)
                return;

            if (!uc.HasBoostProperty("IncreaseMoveSpeed", boost)) {
                uc.AddProperty("IncreaseMoveSpeed", boost);
            }
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            if (!uc)
                return;

            if (!collision.gameObject.CompareTag("Oil") || collision.gameObject.layer != layerOil)
                return;

            uc.RemoveProperty("IncreaseMoveSpeed", boost.Id);
        }
    }
}
