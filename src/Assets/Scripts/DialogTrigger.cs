/*
 * Lets the player start a Fungus dialog block from a world object and shows a floating input
 * prompt for it. Start waits for the database and the world-space canvas, then borrows a cached
 * prompt that Update keeps at the object's position plus Offset; Highlight shows it on focus and
 * OnDestroy returns it to the cache. Interact, also reached through OnPickUp, freezes the player's
 * physics body, hands it to the flowchart and runs the block named by Name. A bubble marks chats
 * listed in the save data's pending dialogs; SaveChat adds keys there and running the dialog
 * removes this object's key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fungus;
using Mivador;
using Rewired;
using SCBInput;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace LordeTo
{
    [ExecuteInEditMode]
    public class DialogTrigger : MonoBehaviour, IItemPickUp
    {
        /// <summary>
        /// Block name that Interact looks up; if the found flowchart has no block with this name,
        /// Interact does nothing.
        /// </summary>
        [Header("需要执行的对话")] public string Name;
        /// <summary>
        /// Fallback glyph used by UpdateTip when no gamepad glyph is found for the Interact action.
        /// </summary>
        public Texture Button;
        /// <summary>
        /// World-space offset of the prompt from this object, applied when the prompt is created
        /// and again every Update.
        /// </summary>
        public Vector2 Offset;
        /// <summary>
        /// Only its y position is used by FocusCamera; leaving it null skips the camera move.
        /// </summary>
        public Transform CameraAnchor;
        /// <summary>
        /// Behavior tree variable name; when set, Interact hands InGameEvents the first tree on
        /// this object that defines it.
        /// </summary>
        public string BehaviorVar;

		/// <summary>
		/// When true, Interact turns InputMgr dialog mode on, and turns it back off if the block
		/// fails to start.
		/// </summary>
		public bool EnableDialogMode;

		/// <summary>
		/// Localization suffix last applied to the prompt, so the language-change handler can skip
		/// when it has not changed.
		/// </summary>
		private string currentSuffix;

        /// <summary>
        /// Localization key for the prompt label, resolved through LocalizedText.
        /// </summary>
        [SerializeField] private string Text = "查看";
        /// <summary>
        /// Key in the pending dialog list; when not blank, Start shows a bubble while the list
        /// contains it.
        /// </summary>
        [SerializeField] private string newChatKey;
        [SerializeField] private GameObject bubblePrefab;
        [SerializeField] private GameObject bubblePivot;
        [SerializeField] private LayerMask itemMask = 1 << 31;
        /// <summary>
        /// Bubble made by ShowChatBubble; HideChatBubble removes the pending key only while this
        /// exists.
        /// </summary>
        private GameObject chatBubble;
		/// <summary>
		/// Result buffer for GetKeyName, shared by every instance because it is static.
		/// </summary>
		private static List<Rewired.ActionElementMap> buttonMaps = new List<ActionElementMap>();

		/// <summary>
		/// The list most recently returned by PendingChats; SaveChat and HideChatBubble write it
		/// back to the save data after changing it.
		/// </summary>
		private static List<string> pendingChats;

        private static List<string> PendingChats
        {
            get
            {
                // When the save data holds null, each read makes a new empty list; e.g.
                // SaveChat("a") adds to that fresh list and then stores it, so later reads return
                // the same list.
                return pendingChats = PrefsUtil.CurSaveData.PendingNpcDialogs ?? new List<string>();
            }
        }

        /// <summary>
        /// Borrowed from the canvas cache and null until Start finishes, so every use checks it
        /// first.
        /// </summary>
        private CanvasGroup tip;
        private Text tipText;
        /// <summary>
        /// Filled in Awake from a MeshRenderer in the parents when left unset.
        /// </summary>
        [SerializeField] private Renderer m_renderer;
        public int PickUpPriority => 40;
        public bool ShowSfx => false;

        public bool Equippable => false;

        public bool DestroyAfterPickup => false;

        public SeldaVan.UnitController TriggerUnitController { get; set; }

        public HighlightMode HighlightMode
        {
            get { return HighlightMode.FilledOnly; }
        }

        private string LocalizedText
        {
            get
            {
                // Resolves Text through LocalizeUtil using the current suffix, so the result
                // follows the active language.
                return LocalizeUtil.GetLocalized("localization", LocalizeUtil.Suffix, "cn", Text);
            }
        }

        public Renderer Renderer
        {
            get { return m_renderer; }
        }

        public virtual void Interact()
        {
            // 先查找父物体上是否有节点, 没有, 再按名称找Chat节点
            Flowchart chat = GetComponentInParent<Flowchart>() ??
                             GameObject.FindWithTag("Main Dialog")?.GetComponent<Flowchart>();
            // With no flowchart or no matching block, it returns before the player or input state
            // is touched.
            if (chat == null || !chat.HasBlock(Name))
            {
                return;
            }
            // Stops whatever this flowchart is already running before the new block starts.
            chat.StopAllBlocks();

            // The camera follower's body is treated as the player's; turning simulation off
            // freezes it during the dialog.
            Rigidbody2D body = CameraFollower.active.GetComponent<Rigidbody2D>();
            if(EnableDialogMode)
                InputMgr.shared.DialogMode = true;
            
            body.simulated = false;

            // The flowchart receives the frozen body through its "body" variable; a missing
            // variable is only logged, and only in the editor.
            var variable = chat.GetVariable<Rigidbody2DVariable>("body");
            if (variable != null)
            {
                variable.Value = body;
            }
            else if (Application.isEditor)
            {
                Debug.LogError("failed to set RigidBody2D variable: [body] to player!");
            }

            if (!string.IsNullOrEmpty(BehaviorVar))
            {
                // Prefers an InGameEvents on this object and otherwise takes any one found in the
                // scene.
                var trigger = GetComponent<InGameEvents>();
                if (!trigger)
                {
                    trigger = FindObjectOfType<InGameEvents>();
                }
                if (trigger)
                {
                    // Only trees on this same object are searched; with none defining BehaviorVar,
                    // the trigger is left unchanged.
                    var tree = GetComponents<BehaviorDesigner.Runtime.BehaviorTree>()
                        .Where(m => m.GetVariable(BehaviorVar) != null).FirstOrDefault();
                    if (tree)
                    {
                        trigger.Tree = tree;
                        trigger.ConditionVar = BehaviorVar;
                    }
                }
            }

            var block = chat.FindBlock(Name);
            // If the block does not start, dialog mode and physics are restored so the player is
            // not left frozen.
            if (!chat.ExecuteBlock(block))
            {
				if(EnableDialogMode)
					InputMgr.shared.DialogMode = false;
				
				body.simulated = true;
            }

            // Camera focus and bubble removal run whether or not the block started.
            FocusCamera();
            HideChatBubble();
        }

        public void FocusCamera()
        {
            if (CameraAnchor == null)
            {
                return;
            }
            // The follower is switched off so it does not fight the tween; x stays where it is,
            // and only y moves, over 1.5 seconds.
            CameraFollower.active.enabled = false;
            LeanTween.moveY(Camera.main.gameObject, CameraAnchor.position.y, 1.5f).setEaseOutCubic();
        }

        public static CanvasGroup CreateTip(Vector2 pos, string text, Texture image)
        {
            // Takes a pooled prompt from the world-space canvas cache; OnDestroy hands it back
            // under the same key.
            CanvasGroup tip = WorldSpaceCanvas.current.GetCachedObject("UI/InputTip").GetComponent<CanvasGroup>();
            tip.transform.SetParent(WorldSpaceCanvas.current.transform);
            tip.transform.position = pos;
            UpdateTip(tip, text, image);
            // Created hidden; Highlight shows it when the object gains focus.
            tip.gameObject.SetActive(false);
            return tip;
        }

        public static void UpdateTip(CanvasGroup tip, string text, Texture image)
        {
            // don't show text for now
            text = string.Empty;
            
            // The true argument also finds inactive children, which matters because the glyph
            // object may have been hidden earlier.
            Text tipText = tip.GetComponentInChildren<Text>(true);
            RawImage glyph = tip.GetComponentInChildren<RawImage>(true);

            if (InputMgr.shared.JoystickInUse)
            {
                if (tipText)
                {
                    tipText.text = text;
                }

                if (glyph)
                {
                    // Gamepad path: shows the controller glyph for Interact, falling back to the
                    // image passed in.
                    glyph.texture = GetTexture("Default", "Interact") ?? image;
                    glyph.gameObject.SetActive(true);
                }
            }
            else
            {
                // Keyboard path: with text cleared above, the label is only the bracketed key,
                // e.g. "[E] " with colour tags; with no bound key the label keeps its old text.
                // The glyph is hidden.
                KeyCode k = GetKey("Interact");
                if (k != KeyCode.None && tipText)
                {
                    tipText.text = $"[<color=#00FF00>{k}</color>] {text}";
                }

                if (glyph)
                {
                    glyph.gameObject.SetActive(false);
                }
            }
        }

        public static string GetButton(string action)
        {
            string keyName = string.Empty;
            // Reads player 0's saved or default map for the last used gamepad and returns the
            // first bound element name, or an empty string when no gamepad or binding exists.
            Controller lastActiveController = ReInput.controllers.GetLastActiveController(ControllerType.Joystick);
            if (lastActiveController != null)
            {
                Joystick joystick = ReInput.controllers.GetJoystick(lastActiveController.id);
                var maps = ReInput.mapping.GetJoystickMapInstanceSavedOrDefault(0, joystick, "Default", "Default")
                    .ElementMapsWithAction(action);
                if (maps.Any())
                {
                    keyName = maps.First().elementIdentifierName;
                }
            }
            return keyName;
        }

        public static KeyCode GetKey(string action)
        {
            return GetKeyCode("Default", action);
        }

        public static string GetKeyName(string category, string action)
        {
            // Matches by the action's descriptive name, not its internal name, and reads the first
            // match from the shared buffer.
            if (ReInput.mapping.GetKeyboardMapInstanceSavedOrDefault(0, category, "Default")
                    .GetButtonMapMatches(m => m.actionDescriptiveName.Equals(action), buttonMaps) > 0)
            {
                string keyName = buttonMaps[0].elementIdentifierName;
                // Names of one character or none are padded, e.g. "E" becomes " E ".
                if(keyName.Length <= 1)
                    keyName = " " + keyName + " ";
                return keyName;
            }
            return string.Empty;
        }

        public static KeyCode GetKeyCode(string category, string action)
        {
            // First keyboard key bound to the action in the given category, or KeyCode.None when
            // nothing is bound.
            var maps = ReInput.mapping.GetKeyboardMapInstanceSavedOrDefault(0, category, "Default")
                .ButtonMapsWithAction(action);
            if (maps.Any())
            {
                return maps.First().keyCode;
            }
            return KeyCode.None;
        }

        public static Texture2D GetTexture(string category, string action)
        {
            // Returns null when no gamepad has been used or no button is bound.
            Joystick joystick = ReInput.controllers.GetLastActiveController<Joystick>();
            if (joystick == null)
            {
                return null;
            }

            JoystickMap joystickMap = ReInput.mapping.GetJoystickMapInstanceSavedOrDefault(0, joystick, category, "Default");
            ActionElementMap elementMapWithAction = joystickMap.GetFirstButtonMapWithAction(action);
            if (elementMapWithAction == null)
            {
                // Falls back to matching the descriptive name when no map uses the action name
                // directly.
                elementMapWithAction = joystickMap.GetFirstButtonMapMatch(m => m.actionDescriptiveName.Equals(action));
                if (elementMapWithAction == null)
                {
                    return null;
                }
            }
            // The glyph is chosen by the controller's hardware type and the bound element id.
            return InputMgr.shared.GetJoystickGlyph(joystick.hardwareTypeGuid, elementMapWithAction.elementIdentifierId);
        }

        [OnMessage("UI_CHANGE_LANGUAGE_SETTINGS")]
        private void UpdateTipOnLangChanged(object w = null, object l= null)
        {
            // Skips when the language has not changed or the prompt has not been made yet.
            if(currentSuffix == LocalizeUtil.Suffix || tip == null)
                return;

            if (InputMgr.shared.JoystickInUse)
            {
                if (tipText)
                {
                    // Unlike UpdateTip, this puts the localized label into the prompt.
                    tipText.text = LocalizedText;
                }
            }
            else
            {
                KeyCode k = GetKey("Interact");
                if (k != KeyCode.None && tipText)
                {
                    tipText.text = $"[<color=#00FF00>{k}</color>] {LocalizedText}";
                }
            }

            currentSuffix = LocalizeUtil.Suffix;
        }


        private void Awake()
        {
            if (!m_renderer)
            {
                m_renderer = GetComponentInParent<MeshRenderer>();
            }
            // Registered here and unregistered in OnDestroy, so each instance receives language
            // changes only while it exists.
            MessageCenter.shared.Register("UI_CHANGE_LANGUAGE_SETTINGS", UpdateTipOnLangChanged);
        }

        private IEnumerator Start()
        {
            // Waits for the database, one end of frame, and the world-space canvas before building
            // the prompt, since CreateTip needs the canvas.
            while (DbUtil.active == null)
            {
                yield return null;
                
            }
            yield return new WaitForEndOfFrame();
            while (!WorldSpaceCanvas.current)
            {
                yield return null;
            }
            tip = CreateTip((Vector2)transform.position + Offset, LocalizedText, Button);
            tipText = tip.GetComponentInChildren<Text>();
            currentSuffix = LocalizeUtil.Suffix;
            // The bubble can only appear once the save data's pending list is reachable, so it is
            // checked here, not in Awake.
            if (!string.IsNullOrWhiteSpace(newChatKey))
            {
                ShowChatBubble();
            }
        }
        private void Update()
        {
            if (tip)
            {
                // If the prompt has lost its parent, it is put back under the current world-space
                // canvas.
                if (tip.transform.parent == null)
                {
                    tip.transform.SetParent(WorldSpaceCanvas.current.transform);
                }
                // Follows this object every frame using the same Offset as at creation.
                tip.transform.position = transform.position + new Vector3(Offset.x, Offset.y);
            }
        }

        private void OnEnable()
        {
            if (tip)
            {
                // Refreshes the prompt when re-enabled; on the first enable the prompt does not
                // exist yet and Start builds it.
                UpdateTip(tip, LocalizedText, Button);
            }
        }

        private void OnDisable()
        {
            if (tip)
            {
                tip.gameObject.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            MessageCenter.shared.UnRegister("UI_CHANGE_LANGUAGE_SETTINGS", UpdateTipOnLangChanged);
            if (tip)
            {
                WorldSpaceCanvas.current.CacheObject("UI/InputTip", tip.gameObject);
            }
        }

        private void ShowChatBubble()
        {
            // Needs both the prefab and the pivot; without either, no bubble is shown.
            if (bubblePrefab == null || bubblePivot == null)
            {
                return;
            }

            if (!PendingChats.Contains(newChatKey))
            {
                return;
            }

            // Spawned as a child of the pivot at its origin.
            chatBubble = Instantiate(bubblePrefab, bubblePivot.transform);
            chatBubble.transform.localPosition = Vector3.zero;
        }

        private void HideChatBubble()
        {
            if (!chatBubble)
            {
                return;
            }

            Destroy(chatBubble);
            // Consumes the key and stores the list back so the bubble stays gone after saving.
            PendingChats.Remove(newChatKey);
            PrefsUtil.CurSaveData.PendingNpcDialogs = pendingChats;
        }

        public static void SaveChat(string key)
        {
            // Duplicates are not checked, so the same key can be added more than once.
            PendingChats.Add(key);
            PrefsUtil.CurSaveData.PendingNpcDialogs = pendingChats;
        }

        public void OnPickUp()
        {
            Interact();
        }

        public void OnDropOff()
        {
        }

        public bool Highlight(bool focus)
        {
            if (tip)
            {
                // Alpha and active state both follow focus; the prompt is refreshed each time it
                // is shown so it matches the current input device.
                tip.alpha = focus ? 1 : 0;
                tip.gameObject.SetActive(focus);
                if (focus)
                {
                    UpdateTip(tip, LocalizedText, Button);
                }
            }
            // Always reports success, whether or not a prompt exists.
            return true;
        }
    }
}
