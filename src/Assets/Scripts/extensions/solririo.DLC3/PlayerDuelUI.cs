/*
 * Shows the interact-button prompt during a duel. Awake picks one of two layouts. If the keyboard
 * object is assigned, V1 toggles a joystick or keyboard object and writes the key name into its
 * TextMeshPro. Otherwise V2 shows a text or image and plays a Spine loop chosen by input type. The
 * component registers with MessageCenter, and each WM.PLAYER.DUEL.UI message with true shows the
 * prompt and hides it 0.4 seconds later.
 */
using Mivador;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Spine.Unity;
using SCB;
using LordeTo;

namespace SeldaVan
{
public class PlayerDuelUI : MonoBehaviour
{
    [Header("Version 1")]
    [SerializeField]
    private GameObject joystick;

    [Header("Version 1")]
    [SerializeField]
    private GameObject keyboard;

    private TextMeshPro mesh;

    [Header("Version 2")]
    [SerializeField]
    private SkeletonGraphic spine;
    [SerializeField]
    private Text tipJoystick;
    [SerializeField]
    private Text tipShortKey;
    [SerializeField]
    private Text tipLongKey;
    [SerializeField]
    private RawImage imgJoystick;
    /// <summary>
    /// Set once in Awake to the V1 or V2 method; every show and hide goes through it.
    /// </summary>
    private Action<bool> EnableTip;

    private void EnableTipV1(bool enable)
    {
        if (SCBInput.InputMgr.shared.JoystickInUse)
        {
            joystick.SetActive(enable);
            keyboard.SetActive(false);
        }
        else
        {
            if (enable)
            {
                KeyCode keyCode = DialogTrigger.GetKey("Interact");
                // With no key bound, the text keeps its previous value.
                if (keyCode != KeyCode.None) {
                    mesh.text = string.Format("{0}", keyCode);
                }
            }
            joystick.SetActive(false);
            keyboard.SetActive(enable);
        }
    }

    private void EnableTipV2(bool enable)
    {
        if (!enable) {
            tipLongKey.enabled = false;
            tipShortKey.enabled = false;
            tipJoystick.enabled = false;
            imgJoystick.enabled = false;
            // Clears track 0 with zero mix time, so the loop stops at once.
            spine.AnimationState.SetEmptyAnimation(0, 0);
            return;
        }

        string anim;
        if (SCBInput.InputMgr.shared.JoystickInUse)
        {
            Texture2D tex = DialogTrigger.GetTexture("Default", "Interact");
            // The joystick layout prefers a button texture and falls back to the button text when
            // none is found.
            if (tex)
            {
                imgJoystick.texture = tex;
                imgJoystick.enabled = true;
                anim = "ps4_loop";
            }
            else
            {
                string b = DialogTrigger.GetButton("Interact");
                tipJoystick.text = b;
                tipJoystick.enabled = true;
                anim = "handle_loop";
            }
        } else
        {
            KeyCode keyCode = DialogTrigger.GetKey("Interact");
            string str = string.Format("{0}", keyCode);
            // Key names longer than three characters use the wide layout: Space (5 letters) gets
            // space_loop, while E gets keys_loop.
            if (str.Length > 3) {
                anim = "space_loop";
                tipLongKey.text = str;
                tipLongKey.enabled = true;
            } else
            {
                anim = "keys_loop";
                tipShortKey.text = str;
                tipShortKey.enabled = true;
            }
        }

        // Every branch above assigns anim, so this check only guards against an empty name.
        if (!string.IsNullOrEmpty(anim))
        {
            spine.AnimationState.SetAnimation(0, anim, true);
        }
    }

    private void Awake()
    {
        Share<MessageCenter>.shared.Register(this);
        if (keyboard) {
            EnableTip = EnableTipV1;
            mesh = keyboard.GetComponentInChildren<TextMeshPro>();
        }
        else
             EnableTip = EnableTipV2;
    }

    private void OnDestroy()
    {
        Share<MessageCenter>.shared.UnRegister(this);
    }

    [OnMessage("WM.PLAYER.DUEL.UI")]
    private void OnDuel(object w, object l)
    {
        // The payload must be a boxed bool; anything else throws.
        var enable = (bool)w;
        EnableTip.Invoke(enable);
        if (enable)
            StartCoroutine(CoHide());
    }

    IEnumerator CoHide()
    {
        // wait 0.4s 等待对峙处理锁定玩家旋转方向后
        yield return new WaitForSeconds(0.4f);
        // Hides through the same layout method chosen in Awake.
        EnableTip.Invoke(false);
    }
}
}
