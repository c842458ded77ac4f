/*
 * Damages a locked target by handing this object to the target's UnitHit as if it had entered the
 * trigger, and skips missing, dead or hitless targets.
 */
using UnityEngine;

namespace SeldaVan
{
    public class UnitLockDamage : MonoBehaviour
    {
        public UnitController TargetUC;
        public int Damage = 10;

        void Awake()
        {
            // Passing gameObject as context makes the log entry select this object in the editor.
            Debug.Log("Find where this script is attached: " + gameObject.name, gameObject);
        }

        public void DamageTarget()
        {
            if (TargetUC == null || !TargetUC.Alive)
                return;

            var hit = TargetUC.GetComponentInChildren<UnitHit>();
            if (hit == null)
                return;

            hit.OnTriggerEnter2DGameObject(gameObject);
        }
    }
}
