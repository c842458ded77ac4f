/*
 * Shows either a keyboard hint or a joystick hint for one input button, switching when InputMgr's
 * JoystickInUse changes. LateUpdate acts only when that flag differs from the last value seen. The
 * keyboard label and joystick sprite are therefore rebuilt on a switch, not every frame. Both come
 * from LordeTo.DialogTrigger lookups keyed by category and button.
 */
using UnityEngine;
using UnityEngine.UI;
public class InputButtonTooltip : MonoBehaviour
{
	[SerializeField]
	private string category = "Default";
	[SerializeField]
	private string button;
	[SerializeField]
	private GameObject keyboard;
	[SerializeField]
	private GameObject joystick;
	private Image joystickButton;
	/// <summary>
	/// Nullable so that the first LateUpdate always applies a state, since there is no previous
	/// value to compare.
	/// </summary>
	private bool? lastJoystick;
	private void Start()
	{
		joystickButton = joystick.GetComponentInChildren<Image>();
	}
	private void LateUpdate()
	{
		bool joystickInUse = Mivador.Singleton<SCBInput.InputMgr>.shared.JoystickInUse;
		if (lastJoystick.HasValue && lastJoystick.Value == joystickInUse)
		{
			return;
		}
		if (!joystickInUse)
		{
			UpdateKey();
		}
		else if ((bool)joystickButton)
		{
			Texture2D texture = LordeTo.DialogTrigger.GetTexture(category, button);
			if ((bool)texture)
			{
				float width = texture.width;
				float height = texture.height;
				// Wraps the whole texture in a sprite pivoted at its center; a new sprite is
				// created on each switch to joystick.
				Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, width, height), Vector2.one * 0.5f);
				joystickButton.sprite = sprite;
				joystickButton.preserveAspect = true;
			}
		}
		UnityEngine.GameObject gameObject = joystick.gameObject;
		bool active = joystickInUse;
		gameObject.SetActive(active);
		if ((bool)keyboard)
		{
			UnityEngine.GameObject gameObject2 = keyboard.gameObject;
			bool active2 = !joystickInUse;
			gameObject2.SetActive(active2);
		}
		lastJoystick = joystickInUse;
	}
	private void UpdateKey()
	{
		if (!keyboard || string.IsNullOrWhiteSpace(button))
		{
			return;
		}
		Text textComp = keyboard.GetComponentInChildren<Text>();
		if (!textComp)
		{
			return;
		}
		string keyName = LordeTo.DialogTrigger.GetKeyName(category, button);
		if (!string.IsNullOrEmpty(keyName))
		{
			textComp.text = keyName;
			return;
		}
		KeyCode keyCode = LordeTo.DialogTrigger.GetKeyCode(category, button);
		if (keyCode == KeyCode.None)
		{
			// With no key bound, hides the label's parent, unless the Text sits on this object
			// itself.
			if (textComp.gameObject != base.gameObject)
			{
				textComp.transform.parent.gameObject.SetActive(false);
			}
			return;
		}
		switch (keyCode)
		{
			case KeyCode.Return:
				keyName = "Enter";
				break;
			case KeyCode.Escape:
				keyName = "Esc";
				break;
			default:
				keyName = keyCode.ToString();
				// Single-character names such as A become " A ", padded with a space on each side.
				if (keyName.Length <= 1)
				{
					keyName = " " + keyName + " ";
				}
				break;
		}
		textComp.text = keyName;
	}
}
