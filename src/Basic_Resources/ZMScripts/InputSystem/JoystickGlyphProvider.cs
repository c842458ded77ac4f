/*
 * Logging component that, from Start on, reacts to each controller connection. It logs the Default
 * joystick layout name and loads that controller's saved or default Menu/Default joystick map. It
 * then logs every element map bound to an action described as Left, and looks up the first
 * element, axis and button maps for Left in four ways.
 */
using UnityEngine;
using Rewired;

namespace SCBInput
{
	public class JoystickGlyphProvider : MonoBehaviour
	{
		void Start() {
			ReInput.ControllerConnectedEvent += OnControllerConnected;
		}

		private void OnControllerConnected(ControllerStatusChangedEventArgs args) {
			InputLayout layout = ReInput.mapping.GetJoystickLayout("Default");
			Debug.Log("Joystick layout: " + layout.descriptiveName);

			JoystickMap map = ReInput.mapping.GetJoystickMapInstanceSavedOrDefault(0, args.controller.identifier, "Menu", "Default");
			
			foreach(var element in map.GetElementMaps()) {
				if(element.actionDescriptiveName.Equals("Left")) {
					Debug.Log(string.Format("{0}: {1} - {2}", element.actionDescriptiveName, element.elementIdentifierName, element.elementType));
				}
			}
			var map1 = map.GetFirstElementMapWithAction("Left");
			var map2 = map.GetFirstAxisMapWithAction("Left");
			var map3 = map.GetFirstButtonMapWithAction("Left");
			var map4 = map.GetFirstButtonMapMatch(m=>m.actionDescriptiveName.Equals("Left"));
		}
	}
}
