/*
 * Runs a player's boomerang attack. While the boomerang field is empty, an "attack0" action throws
 * a boomerang, and holding the attack button charges a strength value shown on either a small
 * accumulator (fixed-direction white-grade weapons) or the aim guide line. OnActivate caches those
 * two displays and subscribes OnRecycle to "RECYCLE_BOOMERANG". OnRecycle stamps the time a
 * matching boomerang returns, and Throw gives a 25% damage bonus inside ExtraDamageDuration of
 * that stamp. DoAction then scales animation speed from unit properties and, after "attack1",
 * starts a coroutine that can end that action early when attack is held.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mivador;
using SCBInput;
using SCBUtility;
using NorviLor;
using Spine;
using UnityEngine;
namespace SeldaVan
{
	public class PlayerBoomerangActionGroup : PlayerDefaultActionGroup
	{
		private GameObject Prefab;
		private Coroutine _lastCoroutine;
		private Transform _aim;
		private PlayerAimGuideLine _guideLine;
		private PlayerAccumulator _accumulator;
		private bool _lastAim;
		private bool _fixedDir;
		private float _lastAccu;
		private float _lastAccuStartTime;
		private float _atkBtnPressedTImeElapsed;
		private float _lastRecycleTime;
		private const float shotOffset = 0.2f;
		private const float AccuThreshold = 0.1f;
		private Coroutine _lastCoWaitNextAttack;
		private GameObject boomerang;
		/// <summary>
		/// Uses Unity's object-to-bool conversion, which is false for both null and destroyed
		/// objects.
		/// </summary>
		public bool IsThrowing => (bool)boomerang;
		public bool IsAccumulating => _lastAccu > 0.1f;
		public override float Accumulation => _lastAccu;
		/// <summary>
		/// Seconds after a recycle during which the next throw gets the damage bonus; it is static,
		/// so every instance shares it.
		/// </summary>
		public static float ExtraDamageDuration { get; set; }
		protected override void OnActivate(bool active)
		{
			// Direction is fixed only for white-grade weapons, and the flag is never cleared here,
			// so it stays set after a later weapon change.
			UnitController unitController = GetUnitController();
			if ((bool)unitController && unitController.Weapons.CurWeapon().Grade == WeaponGradeEnum.WHITE)
			{
				_fixedDir = true;
			}
			if (_guideLine == null)
			{
				_guideLine = Owner.GetComponentInChildren<PlayerAimGuideLine>(includeInactive: true);
			}
			if (_accumulator == null)
			{
				_accumulator = Owner.GetComponentInChildren<PlayerAccumulator>(includeInactive: true);
			}
			if (!active)
			{
				_guideLine.Show(show: false, 0f, 0f, 20f);
				_guideLine.ShowAccum(showAccum: false);
			}
			// Runs after the lookups above, so _guideLine must exist on the owner or this line and
			// the hide calls fail.
			_aim = _guideLine.transform;
			if (active)
			{
				MessageCenter.shared.Register("RECYCLE_BOOMERANG", OnRecycle);
			}
			else
			{
				MessageCenter.shared.UnRegister("RECYCLE_BOOMERANG", OnRecycle);
			}
		}
		private void OnRecycle(object w, object l)
		{
			Boomerang boomerang = w as Boomerang;
			// Only the boomerang this group threw counts. Any other boomerang sending the message
			// leaves the timer unchanged.
			if ((bool)boomerang && boomerang.gameObject == this.boomerang)
			{
				_lastRecycleTime = Time.time;
			}
		}
		public override bool DoAction(string actionName, UnitOrientation orientation, bool loop, Spine.AnimationState.TrackEntryEventDelegate theEvent = null)
		{
			// Throwing and charging are skipped while a boomerang is out, but speed scaling and
			// the base action still run.
			if (!boomerang)
			{
				if (actionName == "attack0")
				{
					ThrowBoomerang(orientation);
				}
				// Any action named "attack..." passes true, which clears the charge display, so
				// charging only builds during non-attack actions.
				UpdateAccumulation(actionName.StartsWith("attack"));
			}
			UpdateSpeed(actionName);
			bool result = base.DoAction(actionName, orientation, loop, theEvent);
			// Reads the name recorded by the base call, so this must come after it. Restarting the
			// coroutine keeps only one wait alive.
			if (_lastActionName == "attack1")
			{
				if (_lastCoWaitNextAttack != null)
				{
					CoroutineUtil.shared.StopCoroutine(_lastCoWaitNextAttack);
				}
				_lastCoWaitNextAttack = CoroutineUtil.shared.StartCoroutine(CoWaitNextAttack());
			}
			return result;
		}
		private IEnumerator CoWaitNextAttack()
		{
			// Fallbacks used when any part of the weapon or property lookup throws.
			float AtkFreq = 0.5f;
			float IAtkSpeed = 1f;
			try
			{
				AtkFreq = GetUnitController().Weapons.CurWeapon().WeaponGameObject.GetComponent<WeaponBow>().AttackFrequency;
				IAtkSpeed = GetUnitController().GetUnitProperty("IncreaseAttackSpeed", 0f) + 1f;
			}
			catch
			{
			}
			// For example, with a frequency of 0.5 and IncreaseAttackSpeed 0.25, the wait is 0.5 /
			// 1.25 = 0.4 s.
			yield return new WaitForSeconds(AtkFreq / IAtkSpeed);
			// Polls once per frame until the action completes or changes from "attack1"; holding
			// attack marks it complete.
			while (!_IsComplete && !(_lastActionName != "attack1"))
			{
				if (InputMgr.shared.GetButton("Atk"))
				{
					_IsComplete = true;
					break;
				}
				yield return null;
			}
		}
		private void ThrowBoomerang(UnitOrientation orientation)
		{
			UnitController component = GetUnitController();
			// Without a fixed direction, the facing comes from the mouse while the left button is
			// held, otherwise from the movement direction. Either way it is written back to the
			// unit.
			if (!_fixedDir)
			{
				if (Input.GetMouseButton(0))
				{
					Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
					orientation = UnitUtility.Direction2UnitOrientation((Vector2)(mouseWorldPos - Owner.transform.position), GetUnitController().ActionMgr.ActiveActionCategory.D2O);
					component.Orientation = orientation;
				}
				else
				{
					Vector3 unitMovementDirection = Owner.GetComponentInChildren<UnitController>().UnitMovementDirection;
					orientation = UnitUtility.Direction2UnitOrientation(unitMovementDirection, GetUnitController().ActionMgr.ActiveActionCategory.D2O);
					component.Orientation = orientation;
				}
			}
			if (Prefab == null)
			{
				Prefab = Resources.Load<GameObject>("Weapon/Boomerang");
			}
			if (Prefab != null)
			{
				// Passes the charge built before this call; it is zeroed just after, so the next
				// throw starts uncharged.
				Throw(component, _lastAccu);
			}
			_lastAccu = 0f;
			DisableAccumulation();
		}
		public void Throw(UnitController unit, float strength)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(Prefab);
			if (gameObject == null)
			{
				return;
			}
			UnitController component = gameObject.GetComponentInChildren<UnitController>();
			// For example, DefaultDamage 12 becomes 12 + RoundToInt(3) = 15 if the last recycle
			// was within ExtraDamageDuration.
			if ((bool)component && Time.time - _lastRecycleTime < ExtraDamageDuration)
			{
				component.DefaultDamage += Mathf.RoundToInt((float)component.DefaultDamage * 0.25f);
			}
			PlayerDamageNotify component2 = gameObject.GetComponent<PlayerDamageNotify>();
			if ((bool)component2)
			{
				component2.UC = unit;
				component2.Damage = component.DefaultDamage;
				component2.FullStrength = Mathf.Approximately(strength, 1f);
			}
			Vector3 direction = UnitUtility.Oritation2Direction(unit.Orientation);
			Boomerang component3 = gameObject.GetComponent<Boomerang>();
			if ((bool)component3)
			{
				component3.Thrower = unit;
				component3.Strength = strength;
				component3.ThrowItemDirection = direction;
			}
			BoomerangDamage componentInChildren = gameObject.GetComponentInChildren<BoomerangDamage>();
			if ((bool)componentInChildren)
			{
				componentInChildren.Freezer = Owner.GetComponentInChildren<PlayerFrameFreeze>();
			}
			Vector3 normalized = direction.normalized;
			// Spawns 0.2 times the direction ahead of the guide line. The rotation turns the
			// sprite to face the throw, so (0,1) gives 90°.
			gameObject.transform.position = _guideLine.gameObject.transform.position + direction * 0.2f;
			float angle = Mathf.Atan2(normalized.y, normalized.x) * Mathf.Rad2Deg;
			gameObject.transform.eulerAngles = new Vector3(0f, 0f, angle);
		}
		private void UpdateSpeed(string actionName)
		{
			float speedFactor = 1f;
			string unitPropName = "";
			switch (actionName)
			{
			case "attack1":
				unitPropName = "IncreaseAttackSpeed";
				break;
			case "run":
				unitPropName = "IncreaseMoveSpeed";
				break;
			default:
				unitPropName = "";
				break;
			}
			if (GetUnitController() != null)
			{
				// For example, IncreaseMoveSpeed 0.3 on "run" gives 1.3 for both the group's
				// TimeScale and the Spine animation.
				speedFactor = 1f + GetUnitController().GetUnitProperty(unitPropName, 0f);
			}
			TimeScale = speedFactor;
			if (SpineAnim != null)
			{
				SpineAnim.timeScale = speedFactor;
			}
		}
		private void UpdateAccumulation(bool disableAccu)
		{
			if (InputMgr.shared.GetButtonDown("Atk"))
			{
				// Restarts the hold timer on each press. The charge display appears only after the
				// button has been held more than 0.3 s.
				_lastAccuStartTime = Time.time;
			}
			bool @button = InputMgr.shared.GetButton("Atk");
			if (@button && Time.time - _lastAccuStartTime > 0.3f)
			{
				EnableAccumulation();
			}
			// Releasing after a hold, or an attack action, hides the charge. _lastAim only updates
			// on the other branch, so it stays true after a release.
			if (_lastAim && !@button || disableAccu)
			{
				DisableAccumulation();
			}
			else
			{
				_lastAim = @button;
			}
		}
		private void EnableAccumulation()
		{
			float accum = Mathf.Clamp(_atkBtnPressedTImeElapsed, 0f, 3f);
			if (_fixedDir)
			{
				if (!_accumulator.gameObject.activeSelf)
				{
					_accumulator.ShowTimeElapsed = 0f;
					_accumulator.gameObject.SetActive(value: true);
					_accumulator.transform.localPosition = new Vector2(0f, 0.2f);
				}
				_accumulator.ShowAccum(showAccum: true);
				_accumulator.UpdateAccum(accum);
				// The stored charge is the display's elapsed-to-max ratio, not the clamped hold
				// time, so 0.9 of 1.2 gives 0.75.
				accum = _accumulator.ShowTimeElapsed / _accumulator.ShowTimeMax;
			}
			else
			{
				_guideLine.Show(show: true, 0f, 0.2f, 20f);
				_guideLine.ShowAccum(showAccum: true);
				_guideLine.UpdateAccum(accum);
				accum = _guideLine.ShowTimeElapsed / _guideLine.ShowTimeMax;
			}
			_lastAccu = Mathf.Clamp01(accum);
		}
		private void DisableAccumulation()
		{
			if (_fixedDir)
			{
				_accumulator.UpdateAccum(0f);
				_accumulator.ShowAccum(showAccum: false);
				_accumulator.gameObject.SetActive(value: false);
			}
			else
			{
				_guideLine.UpdateAccum(0f);
				_guideLine.ShowAccum(showAccum: false);
				_guideLine.Show(show: false, 0f, 0.2f, 20f);
			}
			_atkBtnPressedTImeElapsed = 0f;
		}
	}
}
