/*
 * Bow version of the projectile action group. HandleAim follows the attack button and moves
 * through aiming stages by comparing guide-line progress with the weapon's critical timing window;
 * on release it stores the charge and returns true. Fire then emits one arrow, or a fan of
 * ArrowCount arrows at full charge. EmitProjectile builds each arrow's damage, speed, critical and
 * pierce state and registers it in ArrowDict, which CheckPierceThrough and CheckCriticalAccumulate
 * query later.
 */
using System;
using System.Collections.Generic;
using Mivador;
using SCBInput;
using SCBUtility;
using NorviLor;
using UnityEngine;
namespace SeldaVan
{
	public class PlayerBowActionGroup : PlayerProjectileActionGroup
	{
		public enum BowAimingStage
		{
			None,
			Accumulating,
			Critical,
			AfterCritical
		}
		/// <summary>
		/// Optional override for arrow damage; when CustomDamageFunc is unset, NoneLinearDamageCal
		/// is used.
		/// </summary>
		public delegate int GetArrowDamage(int baseDamage, float strength);
		private GameObject PrefabArrow;
		public bool CanPierceThrough;
		private WeaponBase weapon_aiming_bow;
		private BuffAccumulateCriticalTiming criticalTiming_aiming_bow;
		private BowAimingStage current_aiming_stage;
		/// <summary>
		/// Links each arrow's UnitController to its arrow component so pierce and critical flags
		/// can be looked up per arrow.
		/// </summary>
		private Dictionary<UnitController, RangeWeaponArrow> ArrowDict = new Dictionary<UnitController, RangeWeaponArrow>();
		/// <summary>
		/// Both arrays are indexed by the BowAimingStage value (None = 0 to AfterCritical = 3), so
		/// each needs four entries.
		/// </summary>
		public string[] BowAimingAnimationName = new string[4] { "None", "r_1", "r_2", "r_3" };
		public string[] BowAccumulateAnimationName = new string[4] { "None", "ball_1", "ball_2", "ball_3" };
		protected override string GuideAnim => "aim";
		protected override bool ShowGuideLine => true;
		public bool PierceThrough { get; set; }
		public float PierceDamagePercent { get; set; }
		public bool CriticalAccumulate { get; set; }
		public static event Action OnArrowFired;
		public static int ArrowCount { get; set; }
		public static float ArrowOffset { get; set; }
		public static GetArrowDamage CustomDamageFunc { get; set; }
		static PlayerBowActionGroup()
		{
			// The default of one arrow with no spread keeps Fire to a single shot until these
			// statics are changed.
			ArrowCount = 1;
			ArrowOffset = 0f;
		}
		public int NoneLinearDamageCal(int org_damage, float strength)
		{
			// Lerp clamps strength to 0..1, so the factor runs from 0.12 to 1. At strength 0.5,
			// sin 45° ≈ 0.707 gives 0.742, so 100 base damage becomes 74.
			float factor = Mathf.Sin(Mathf.Lerp(0f, 90f, strength) * Mathf.Deg2Rad);
			return Mathf.RoundToInt((float)org_damage * (0.12f + 0.88f * factor));
		}
		public void AddArrow(UnitController arrow_unitcontroller, RangeWeaponArrow range_weapon_arrow)
		{
			if (arrow_unitcontroller != null && range_weapon_arrow != null)
			{
				// Dictionary.Add throws if the same arrow controller is added twice.
				ArrowDict.Add(arrow_unitcontroller, range_weapon_arrow);
				range_weapon_arrow.BowActionGroup = this;
			}
		}
		public void RemoveArrow(UnitController arrow_unitcontroller)
		{
			ArrowDict.Remove(arrow_unitcontroller);
		}
		public bool CheckPierceThrough(UnitController target_arrow)
		{
			if (target_arrow == null)
			{
				return false;
			}
			if (ArrowDict.TryGetValue(target_arrow, out var value))
			{
				if (value.PierceArrow)
				{
					return true;
				}
				return false;
			}
			return false;
		}
		public bool CheckCriticalAccumulate(UnitController target_arrow)
		{
			if (target_arrow == null)
			{
				return false;
			}
			if (ArrowDict.TryGetValue(target_arrow, out var value))
			{
				if (value.CriticalArrow)
				{
					return true;
				}
				return false;
			}
			return false;
		}
		protected override float GetAttackFreqency()
		{
			// Any weapon that isn't a WeaponBow throws here.
			if (GetUnitController().Weapons.CurWeapon() is WeaponBow weaponBow)
			{
				return weaponBow.AttackFrequency;
			}
			throw new Exception("Current weapon is now Bow!");
		}
		private BowAimingStage GetAimingTimeStatus()
		{
			if (criticalTiming_aiming_bow == null || weapon_aiming_bow == null || _guideLine == null)
			{
				return BowAimingStage.None;
			}
			// For example, with a window of 0.6 to 0.8: a progress of 0.5 is Accumulating, 0.7 is
			// Critical (upper bound inclusive) and 0.9 is AfterCritical.
			float progress = _guideLine.ShowTimeElapsed / _guideLine.ShowTimeMax;
			if (progress < criticalTiming_aiming_bow.MinElapsePercent)
			{
				return BowAimingStage.Accumulating;
			}
			if (progress <= criticalTiming_aiming_bow.MaxElapsePercent)
			{
				return BowAimingStage.Critical;
			}
			if (progress > criticalTiming_aiming_bow.MaxElapsePercent)
			{
				return BowAimingStage.AfterCritical;
			}
			// Reached only when every comparison fails, as with a NaN progress.
			return BowAimingStage.None;
		}
		public override void ResetAccumulation()
		{
			// Clears all three attack-button states so a held press doesn't resume aiming at once.
			InputMgr.shared.ClearButton("Atk");
			InputMgr.shared.ClearButtonHold("Atk");
			InputMgr.shared.ClearButtonDown("Atk");
			_showAim = false;
			if (ShowGuideLine)
			{
				_guideLine.Show(_showAim, 0f, 0f, 20f);
			}
			_guideLine.ShowAnim(_showAim, isCritical: false);
			_guideLine.UpdateAccum(0f);
			_guideLine.ResetAccum();
			_lastAccu = 0f;
			AkSoundEngine.PostEvent("Stop_Weapon1_Bow_XL", Owner);
			base.ResetAccumulation();
		}
		protected override void SetAnim(string guideAnim)
		{
			_guideLine.SetBowAnim(guideAnim);
		}
		protected override bool HandleAim()
		{
			bool button = InputMgr.shared.GetButton("Atk");
			if (button)
			{
				// Re-reads the critical timing component only when the equipped weapon has changed
				// since the last lookup.
				if (weapon_aiming_bow == null || criticalTiming_aiming_bow == null || weapon_aiming_bow != GetUnitController().Weapons.CurWeapon() as WeaponBase)
				{
					weapon_aiming_bow = GetUnitController().Weapons.CurWeapon() as WeaponBase;
					criticalTiming_aiming_bow = weapon_aiming_bow.GetComponent<BuffAccumulateCriticalTiming>();
				}
				// The charge is held at zero while aiming and only set on release, so Fire can't
				// see a partial value mid-hold.
				_lastAccu = 0f;
				_showAim = true;
				BowAimingStage bowAimingStage = current_aiming_stage;
				// The animation is switched only on a stage change, and the ready sound plays only
				// on entering Critical.
				if (current_aiming_stage != GetAimingTimeStatus())
				{
					current_aiming_stage = GetAimingTimeStatus();
					_guideLine.SetBowAnim(BowAimingAnimationName[(int)current_aiming_stage]);
				}
				if (current_aiming_stage == BowAimingStage.Critical)
				{
					if (bowAimingStage != BowAimingStage.Critical)
					{
						SoundUtil.Play("bow_ready", Owner);
					}
					_guideLine.ShowAnim(_showAim, isCritical: true);
				}
				else
				{
					_guideLine.ShowAnim(_showAim, isCritical: false);
				}
				_guideLine.ShowBowAccumulateCircle(_showAim, BowAccumulateAnimationName[(int)current_aiming_stage], true);
				if (!_lastAim)
				{
					AkSoundEngine.PostEvent("Play_Weapon1_Bow_XL", Owner);
				}
			}
			bool result = false;
			// On release, the charge becomes the guide line's progress clamped to 0..1, the
			// displays are hidden, and true tells the caller to fire.
			if (_lastAim && !button)
			{
				_lastAccu = Mathf.Clamp01(_guideLine.ShowTimeElapsed / _guideLine.ShowTimeMax);
				_showAim = false;
				_guideLine.ShowAnim(_showAim, isCritical: false);
				_guideLine.ShowBowAccumulateCircle(_showAim, null, false);
				_guideLine.UpdateAccum(0f);
				result = true;
				current_aiming_stage = BowAimingStage.None;
				AkSoundEngine.PostEvent("Stop_Weapon1_Bow_XL", Owner);
			}
			if (!_lastAim && button)
			{
				MessageCenter.shared.SendMessage("PLAYER_ACCUMLATE_ATTACK_START", null, null);
			}
			_lastAim = button;
			return result;
		}
		protected override GameObject EmitProjectile(Vector3 direction, UnitOrientation orientation)
		{
			if (PrefabArrow == null)
			{
				PrefabArrow = Resources.Load<GameObject>("Weapon/Range_Arrow");
			}
			if (!PrefabArrow)
			{
				return null;
			}
			GameObject gameObject = UnityEngine.Object.Instantiate(PrefabArrow);
			if (gameObject != null)
			{
				UnitController component = gameObject.GetComponent<UnitController>();
				if (component != null)
				{
					component.Orientation = orientation;
				}
				component.ReferenceUnitController = GetUnitController();
				Vector3 normalized = direction.normalized;
				gameObject.transform.position = _guideLine.gameObject.transform.position + _guideLine.PlayerAimingOffset;
				float angle = Mathf.Atan2(normalized.y, normalized.x) * Mathf.Rad2Deg;
				gameObject.transform.eulerAngles = new Vector3(0f, 0f, angle);
				WeaponBase weaponBase = GetUnitController().Weapons.CurWeapon() as WeaponBase;
				// A floor of 0.1 keeps even an uncharged shot at sin 9° ≈ 0.156, about 26% of base
				// damage, under the default formula.
				float b = Mathf.Max(0.1f, _lastAccu);
				// Integer Random.Range excludes its upper bound, so the + 1 makes DamageMax
				// reachable.
				int baseDamage = UnityEngine.Random.Range(weaponBase.DamageMin, weaponBase.DamageMax + 1);
				int damage = ((CustomDamageFunc != null) ? CustomDamageFunc(baseDamage, b) : NoneLinearDamageCal(baseDamage, b));
				PlayerDamageNotify component2 = gameObject.GetComponent<PlayerDamageNotify>();
				if ((bool)component2)
				{
					component2.Damage = damage;
					component2.UC = component.ReferenceUnitController;
					component2.FullStrength = Mathf.Approximately(_lastAccu, 1f);
				}
				RangeWeaponBase component3 = gameObject.GetComponent<RangeWeaponBase>();
				if (component3 != null)
				{
					_atkBtnPressedTimeElapsed = _guideLine.ShowTimeElapsed;
					float attackSpeed = GetUnitController().GetUnitProperty("IncreaseAttackSpeed", 0f) + 1f;
					component3.OwnerUC = GetUnitController();
					component3.Launcher = weaponBase;
					component3.Damage = damage;
					component3.ChargePercent = _lastAccu;
					component3.PiercePercent = PierceDamagePercent;
					// For example, a charge of 0.4 with IncreaseAttackSpeed 0.2 scales the speed
					// by 0.7 × 1.2 = 0.84.
					component3.Speed *= Mathf.Clamp(_lastAccu, 0.7f, 1f) * attackSpeed;
					component3.TargetPos = _guideLine.TargetPos;
				}
				RangeWeaponArrow component4 = gameObject.GetComponent<RangeWeaponArrow>();
				if (component4 != null)
				{
					BuffAccumulateCriticalTiming component5 = weaponBase.GetComponent<BuffAccumulateCriticalTiming>();
					if (component5 != null)
					{
						// Critical uses strict bounds on both ends of the timing window. With no
						// timing component the arrow is never critical.
						component4.CriticalArrow = _guideLine.ShowTimeElapsed / _guideLine.ShowTimeMax > component5.MinElapsePercent && _guideLine.ShowTimeElapsed / _guideLine.ShowTimeMax < component5.MaxElapsePercent;
					}
					else
					{
						component4.CriticalArrow = false;
					}
					if (CanPierceThrough)
					{
						// Piercing needs both CanPierceThrough and a critical arrow.
						component4.PierceArrow = component4.CriticalArrow;
					}
				}
				if (component != null && component3 != null && component4 != null)
				{
					AddArrow(component, component4);
					component3.Init();
					if (component4.CriticalArrow)
					{
						// Animation index 2 marks critical arrows, 1 partial charge and 3 full
						// charge.
						component4.ArrowSpineAnim.AnimationState.SetAnimation(0, RangeWeaponArrow.ArrowAnimationName[2], loop: false);
					}
					else
					{
						if (component4.ChargePercent < 1f)
						{
							component4.ArrowSpineAnim.AnimationState.SetAnimation(0, RangeWeaponArrow.ArrowAnimationName[1], loop: false);
						}
						if (component4.ChargePercent >= 1f)
						{
							component4.ArrowSpineAnim.AnimationState.SetAnimation(0, RangeWeaponArrow.ArrowAnimationName[3], loop: false);
						}
					}
					// The playback rate runs from 0.3 to 0.6 as the charge goes from 0.5 or less
					// up to 1.
					component4.ArrowSpineAnim.timeScale = Mathf.Clamp(_lastAccu, 0.5f, 1f) * 0.6f;
					// Makes ArrowBody a sibling of the arrow rather than its child, so the arrow's
					// transform no longer moves it.
					component4.ArrowBody.transform.SetParent(component4.transform.parent);
				}
			}
			return gameObject;
		}
		protected override void Fire(Vector3 direction, UnitOrientation orientation)
		{
			MessageCenter.shared.SendMessage("PLAYER_ACCUMULATE_RESET", null, null);
			// Multiple arrows need a charge of approximately 1; any lower charge fires one.
			int count = (Mathf.Approximately(_lastAccu, 1f) ? ArrowCount : 1);
			bool fired = false;
			for (int i = 0; i < count; i++)
			{
				int side = ((i % 2 == 0) ? 1 : (-1));
				// The angles alternate sides and widen: i = 0 to 4 give 0, −offset, +offset,
				// −3·offset, +3·offset degrees about the z axis.
				int step = ((i % 2 == 0) ? (i - 1) : i);
				if (i == 0)
				{
					step = 0;
				}
				if ((bool)EmitProjectile(Quaternion.AngleAxis(0f + (float)step * ArrowOffset * (float)side, new Vector3(0f, 0f, 1f)) * direction, orientation))
				{
					fired = true;
				}
			}
			// The charge and guide line reset and the event fires only if at least one arrow
			// spawned.
			if (fired)
			{
				_lastAccu = 0f;
				_guideLine.ResetAccum();
				PlayerBowActionGroup.OnArrowFired?.Invoke();
			}
		}
	}
}
