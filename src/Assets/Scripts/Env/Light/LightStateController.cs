/*
 * Shows or hides this light's game object whenever Room raises handlerSetUILightState, and
 * unsubscribes when destroyed.
 */
using UnityEngine;
using LordeTo;

[RequireComponent(typeof(Light))]
public class LightStateController : MonoBehaviour {
    Light underControlLight;

	void Awake(){
        underControlLight = GetComponent<Light>();
        Room.handlerSetUILightState += SetLightState;
	}

    void SetLightState(bool param){
        underControlLight.gameObject.SetActive(param);
    }

    void OnDestroy(){
        Room.handlerSetUILightState -= SetLightState;
    }
}
