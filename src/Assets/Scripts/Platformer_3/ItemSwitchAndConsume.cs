/*
 * Handles item use and item switching for the unit found in children, and shows an item panel that
 * fades out after each switch. Each frame the panel follows the unit. Input is skipped while the
 * switch cooldown runs or time is stopped. Stun, freeze, charging or the hit action cancel the
 * consume button; otherwise Consume presses and releases go to the item manager. The panel is
 * found in, or instantiated into, the world-space canvas on enable, and is destroyed with this
 * component.
 */
using SCBInput;
using SeldaVan;
using LORVIRAUtility;
using Mivador;
using UnityEngine;

public class ItemSwitchAndConsume : MonoBehaviour {
	private UnitController _uc;
	
	public float SwitchInterval = 0.15f;
	
	private SCB.SCBEase _ease = new SCB.SCBEase();

	private CanvasGroup itemPanel;
	
	private float itemAlpha;

	private void Awake() {
		// Without a unit controller the component removes itself, since Update dereferences _uc
		// without checks.
		_uc = GetComponentInChildren<UnitController>();
		if (_uc == null) {
			Destroy(this);
			return;
		}
		// Clears the panel's icons whenever the level layout is replaced; the handler is removed
		// in OnDestroy.
		ProceduralDungeon.LayoutMgr.OnLevelReplaced += ClearItemUI;
	}
	
	private void OnEnable() {
		if (!CurrentBaseT<WorldSpaceCanvas>.current) {
			return;
		}
		var result = CurrentBaseT<WorldSpaceCanvas>.current.GetComponentInChildren<UIPanelItemIconCoverFlow>();
		if (result) {
			itemPanel = result.GetComponent<CanvasGroup>();
		}
		else {
			var panel = Resources.Load<CanvasGroup>("UI/" + "Panel-ItemIconCoverFlow");
			itemPanel = Instantiate(panel, CurrentBaseT<WorldSpaceCanvas>.current.transform);
		}
	}

	private void Update() {
		if (itemPanel) {
			// itemAlpha starts at 2 after a switch and drops by 2 per second, so it reaches 0
			// after one second and keeps falling below that.
			itemPanel.alpha = itemAlpha;
			itemPanel.transform.position = _uc.transform.position;
			itemAlpha -= Time.deltaTime * 2f;
		}
		if (!_ease.IsFinished || Mathf.Approximately(Time.timeScale, 0f)) {
			return;
		}
		if (_uc.Items == null) {
			return;
		}

		bool isStun = _uc.TheBuffMgr.HasBuffType(BuffMgr.BuffEnum.STUN) > 0;
		bool isFreeze = _uc.TheBuffMgr.HasBuffType(BuffMgr.BuffEnum.ICE) > 0;
		string action = _uc.ActionMgr.ActiveActionCategory.CurAction;
		if (InputMgr.shared.MiniMap || !_uc.Body.simulated) {
			return;
		}

		// In any of these states consumption is cancelled instead of reading Consume input; item
		// switching below still runs.
		if (isStun | isFreeze) {
			_uc.Items.ConsumeBtnCancel();
		}
		else if (_uc.ActionMgr.ActiveActionCategory.Accumulation > 0f) {
			_uc.Items.ConsumeBtnCancel();
		}
		else if (action == "hit") {
			_uc.Items.ConsumeBtnCancel();
		}
		else {
			if (InputMgr.shared.GetButtonDown("Consume")) {
				if (_uc.Items.CurItem() == null) {
					// Pressing Consume on an empty slot posts a message and plays a sound, and the
					// press is still forwarded.
					MessageCenter.shared.SendMessage("SYSTEM_PLAYER_USE_EMPTY_ITEM", _uc.Items.CurItemIndex);
					AkSoundEngine.PostEvent("Play_UI_UseEnd", _uc.gameObject);
				}
				_uc.Items.CurItemConsumeBtnDown();
			}

			if (InputMgr.shared.GetButtonUp("Consume")) {
				_uc.Items.CurItemConsumeBtnUp();
			}
		}

		if (Switch()) {
			ResetItemAlpha();
		}
	}

	public bool Switch() {
		bool switched = false;

		if (InputMgr.shared.GetButtonDown("Item1")) {
			switched = true;
			_uc.Items.SetItemActive(0);
		} else if (InputMgr.shared.GetButtonDown("Item2")) {
			switched = true;
			_uc.Items.SetItemActive(1);
		} else if (InputMgr.shared.GetButtonDown("Item3")) {
			switched = true;
			_uc.Items.SetItemActive(2);
		} else if (InputMgr.shared.GetButtonDown("Item4")) {
			switched = true;
			_uc.Items.SetItemActive(3);
		} else if (InputMgr.shared.GetButtonDown("PreItem")) {
			switched = true;
			_uc.Items.PreItem();
			// Only PreItem and NextItem start the SwitchInterval cooldown; the direct slot keys do
			// not.
			_ease.StartEasing(SwitchInterval, SCB.SCBEase.EaseType.linear);
		} else if (InputMgr.shared.GetButtonDown("NextItem")) {
			switched = true;
			_uc.Items.NextItem();
			_ease.StartEasing(SwitchInterval, SCB.SCBEase.EaseType.linear);
		}

		return switched;
	}
	
	private void ClearItemUI() {
		if (!itemPanel) {
			return;
		}
		var panel = itemPanel.GetComponent<UIPanelImageCoverFlow>();
		if (panel) {
			panel.ClearAll();
		}
	}
	
	private void OnDestroy() {
		if (itemPanel) {
			Destroy(itemPanel.gameObject);
		}
		ProceduralDungeon.LayoutMgr.OnLevelReplaced -= ClearItemUI;
	}
	
	private void ResetItemAlpha() { 
		itemAlpha = 2f;
	}
}
