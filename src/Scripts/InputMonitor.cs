/*
 * Debug display for input. Each frame it shows the joystick icon only while player 0 owns a
 * Joystick-type controller. It prints the InputMgr axes to two decimals and lists one label line
 * for each active action.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using Mivador;
using SCBInput;

public class InputMonitor : MonoBehaviour
{
  public Image ImageJoyStick;
  public Text TxtPosition;
  public Text TxtButtons;

  void Update()
  {
    // Rewired players cannot be queried before ReInput is ready, so nothing updates until then.
    if (!ReInput.isReady)
    {
      return;
    }
    var controllers = ReInput.players.GetPlayer(0).controllers.Controllers;
    var hasJoyStick = false;
    if (controllers != null)
    {
      foreach (var c in controllers)
      {
        if (c.type == ControllerType.Joystick)
        {
          hasJoyStick = true;
          break;
        }
      }
    }

    ImageJoyStick.enabled = hasJoyStick;
    var input = Singleton<InputMgr>.shared;
    TxtPosition.text = string.Format("({0:f2},{1:f2})", input.Horizontal, input.Vertical);
    // Labels are appended in a fixed order, and with no action active the text is empty.
    var content = string.Empty;
    content += input.Aim ? "瞄准\n" : "";
    content += input.Atk ? "攻击\n" : "";
    content += input.Consume ? "使用道具\n" : "";
    content += input.Interact ? "交互\n" : "";
    content += input.PreItem ? "上一个道具\n" : "";
    content += input.NextItem ? "下一个道具\n" : "";
    content += input.PreWeapon ? "上一个武器\n" : "";
    content += input.NextWeapon ? "下一个武器\n" : "";
    content += input.Roll ? "滚动\n" : "";
    content += input.WeaponSkill ? "武器技能\n" : "";
    TxtButtons.text = content;
  }
}
