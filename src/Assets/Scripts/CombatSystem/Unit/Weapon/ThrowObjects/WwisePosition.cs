/*
 * Every LateUpdate, reports this object's position to the Wwise engine, with the parent unit's
 * facing as the front and Vector3.back as the top. The component disables itself in Awake when no
 * UnitController is above it, so LateUpdate never runs without one.
 */
using SCBUtility;
using UnityEngine;


namespace SeldaVan
{
    [DisallowMultipleComponent]
    public class WwisePosition : MonoBehaviour
    {
        private UnitController uc;
        private Transform t;
        void Awake()
        {
            this.uc = this.GetComponentInParent<UnitController>();

            if (this.uc)
            {
                this.t = this.transform;
            }
            else
            {
                this.enabled = false;
            }
        }

        private void LateUpdate()
        {
            var dir = UnitUtility.Oritation2Direction(this.uc.Orientation);

            AkSoundEngine.SetObjectPosition(this.gameObject, this.t.position, dir, Vector3.back);
        }
    }
}
