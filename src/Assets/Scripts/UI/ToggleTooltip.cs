/*
 * Tints the nearest Image with highlightColor while the toggle is on and puts back the color
 * cached in Awake when it turns off. A UI sound is played on the active camera follower each time
 * it turns on.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SCBUI
{
	public class ToggleTooltip : MonoBehaviour
	{
		[SerializeField]
		private Color highlightColor = new Color(1, 1, 1, 0.2f);

		protected static ToggleTooltip current;

		private Image background;
		private Color defaultColor;

		void Awake()
		{
			background = GetComponentInParent<Image>();
			if (background)
			{
				defaultColor = background.color;
			}
		}

		public void OnToggle(bool isOn)
		{
			Color color = isOn ? highlightColor : defaultColor;
			// Looks for the Image again when Awake found none, first among the parents and then on
			// this object.
			if (background == null)
				background = GetComponentInParent<Image>();
			if (background == null)
				background = GetComponent<Image>();
			if (background != null)
				background.color = color;
			else
				Debug.LogError("Toggle Tool Tip can't find background");

			if (isOn)
			{
				AkSoundEngine.PostEvent("Play_UI_GB", CameraFollower.active.gameObject);
			}
		}
	}
}
