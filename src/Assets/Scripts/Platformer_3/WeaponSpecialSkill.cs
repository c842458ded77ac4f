/*
 * Casts the current weapon's special skill on a WeaponSkill press while the unit is idle, running
 * or has no action. It then blocks further casts for 3 seconds through a coroutine.
 */
using SCBInput;
using SeldaVan;
using LORVIRAUtility;
using Mivador;
using UnityEngine;

public class WeaponSpecialSkill : MonoBehaviour {
	private UnitController _uc;
	
	private bool _ready = true;

	void Awake() {
		_uc = GetComponentInChildren<UnitController>();
		if (_uc == null) {
			Destroy(this);
			return;
		}
	}

	void Update() {
		string action = _uc.ActionMgr.ActiveActionCategory.CurAction;
		if (!string.IsNullOrEmpty(action) && !action.Equals("idle") && !action.Equals("run")) {
			return;
		}
		if (_ready && InputMgr.shared.GetButtonDown("WeaponSkill", 0.5f)) {
			var weapon = _uc.Weapons.CurWeapon();
			if (weapon == null) {
				return;
			}
			// Cleared only once a weapon exists, so an empty slot does not start the cooldown.
			_ready = false;
			weapon.CastSpecialSkill(_uc);
			StartCoroutine(Counter());
		}
	}

	System.Collections.IEnumerator Counter() {
		yield return new WaitForSeconds(3f);
		_ready = true;
	}
}
