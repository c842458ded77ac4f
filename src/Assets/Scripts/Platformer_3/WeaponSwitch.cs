/*
 * Switches the unit's weapon on a PreWeapon or NextWeapon press. After a switch it plays a sound
 * if a weapon is now held and starts a SwitchInterval cooldown. Input is ignored during that
 * cooldown, while charging, with the minimap open, or while the body is not simulated.
 */
using SCBInput;
using SeldaVan;
using LORVIRAUtility;
using Mivador;
using UnityEngine;

public class WeaponSwitch : MonoBehaviour {
	public AK.Wwise.Event Sound;
	
	private UnitController _uc;
	
	public float SwitchInterval = 0.15f;
	
	private SCB.SCBEase _ease = new SCB.SCBEase();

	private void Awake() {
		_uc = GetComponentInChildren<UnitController>();
		if (_uc == null) {
			Destroy(this);
			return;
		}
	}

	private void Update() {
		if (!_ease.IsFinished) {
			return;
		}
		if (_uc.ActionMgr.ActiveActionCategory.Accumulation > 0f) {
			return;
		}
		if (InputMgr.shared.MiniMap || !_uc.Body.simulated) {
			return;
		}
		if (InputMgr.shared.GetButtonDown("PreWeapon")) {
			_uc.Weapons.PreWeapon();
			PostSwitch();
		}
		else if (InputMgr.shared.GetButtonDown("NextWeapon")) {
			_uc.Weapons.NextWeapon(true);
			PostSwitch();
		}
	}

	private void PostSwitch() {
		if (_uc.Weapons.CurWeapon() != null) {
			Sound.Post(_uc.gameObject);
		}
		_ease.StartEasing(SwitchInterval, SCB.SCBEase.EaseType.linear);
	}
}
