/*
 * Notify fires the UnityEvent set in the inspector, so other code can trigger it.
 */
using UnityEngine;
using UnityEngine.Events;

namespace SCBUtility {
	public class FlashWhiteEvent : MonoBehaviour {

		public UnityEvent Event;
		
		public void Notify() {
			Event.Invoke();
		}
	}
}
