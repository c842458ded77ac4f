/*
 * Posts a configured AI message to a behavior tree message center whenever a collider carrying an
 * IExplode component enters this trigger. Start disables the component when the center is unset or
 * the message is blank.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;

namespace SeldaVan
{
    [RequireComponent(typeof(Collider2D))]
    public class ExplosionDetection : MonoBehaviour
    {
        [SerializeField]
        private UnitBehaviorTreeMsgCenter msgCenter;

        [SerializeField]
        private string message;

        void Start()
        {
            if (!msgCenter || string.IsNullOrWhiteSpace(message))
                enabled = false;
        }
        void OnTriggerEnter2D(Collider2D other)
        {
            // Only the entering collider's own object is checked for IExplode, not its parents.
            if (other.GetComponent<IExplode>() != null)
            {
                msgCenter.PostAIMessage(message, null);
            }
        }
    }
}
