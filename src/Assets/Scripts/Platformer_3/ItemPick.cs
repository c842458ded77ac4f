/*
 * Tracks pickups overlapping this object's triggers and lets the player take the chosen one with
 * Interact. Trigger enter, throttled stay and exit keep availablePickups current, and each change
 * reruns UpdatePickupPriority. That method picks the highest PickUpPriority, breaks ties by
 * movement direction through Compare, and highlights and outlines the winner as currentPickup.
 * Update checks input and unit state before calling Pickup, while the public PickUp(GameObject)
 * equips weapons or items directly. Both paths share _ease as a short cooldown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cakeslice;
using SCBInput;
using SeldaVan;
using LORVIRAUtility;
using NorviLor;
using Mivador;
using UnityEngine;
using SCBUtility;

public class ItemPick : MonoBehaviour, IComparer<KeyValuePair<Collider2D, IItemPickUp>> {
	/// <summary>
	/// Creates the unlocked-item list in the current save data when it is missing, so callers never
	/// get null.
	/// </summary>
	public static List<string> Unlocked {
		get {
			if (PrefsUtil.CurSaveData.UnlockedItems == null) {
				PrefsUtil.CurSaveData.UnlockedItems = new List<string>();
			}
			return PrefsUtil.CurSaveData.UnlockedItems;
		}
	}
	
	/// <summary>
	/// Cooldown shared by both pickup paths and the execute branch; no pickup happens until it
	/// reports finished.
	/// </summary>
	private SCB.SCBEase _ease = new SCB.SCBEase();

	[SerializeField]
	private AK.Wwise.Event sound;
	
	[SerializeField]
	private GameObject DivineLight;
	
	private Collider2D[] colliders;
	
	private ContactFilter2D _filter;
	
	private UnitController uc;

	private PlayerPushController pushController;
	
	private IItemPickUp currentPickup;
	
	private Dictionary<Collider2D, IItemPickUp> availablePickups;
	
	private float nextPriorityUpdateTime;
	
	private void Awake() {
		colliders = GetComponents<Collider2D>();
		uc = GetComponentInParent<UnitController>();
		pushController = GetComponentInParent<PlayerPushController>();
		availablePickups = new Dictionary<Collider2D, IItemPickUp>();
	}

	private void OnTriggerEnter2D(Collider2D collision)	{
		CheckCollider(collision);
	}

	private void OnTriggerStay2D(Collider2D other) {
		// Stay fires every physics step, so rechecks are limited to one every 0.1 s.
		if (Time.time < nextPriorityUpdateTime) {
			return;
		}
		CheckCollider(other);
		nextPriorityUpdateTime = Time.time + 0.1f;
	}

	private void OnTriggerExit2D(Collider2D other) {
		if (availablePickups.TryGetValue(other, out var pickup)) {
			availablePickups.Remove(other);
			if (pickup != null) {
				pickup.Highlight(false);
			}
			UpdatePickupPriority();
		}
	}

	private void CheckCollider(Collider2D other) {
		IItemPickUp pickup = other.GetComponent<IItemPickUp>();
		// Ignore collision with colliders that are not pickups.
		if (pickup == null) {
			// A collider without IItemPickUp is set to ignore every collider on this object, so it
			// raises no further callbacks here.
			if (colliders != null) {
				foreach (var eachCollider in colliders) {
					Physics2D.IgnoreCollision(other, eachCollider);
				}
			}
			return;
		}

		availablePickups[other] = pickup;
		UpdatePickupPriority();
	}

	private void Update() {
		// Needs a current pickup and a fresh Interact press, with Pause neither held nor pressed
		// this frame.
		if (currentPickup == null || InputMgr.shared.GetButton("Pause") || InputMgr.shared.GetButtonDown("Pause") || !InputMgr.shared.GetButtonDown("Interact")) {
			return;
		}
		if (uc != null) {
			// A property value above 0.5 counts as on, and then no pickup happens.
			if (uc.GetUnitProperty("PLAYERDUELSYSTEM") > 0.5f) {
				return;
			}
			PlayerExecute pe = uc.GetComponentInChildren<PlayerExecute>();
			// If an execute target is found, Interact starts an execution instead, and the 1 s
			// ease blocks pickups for that time.
			if (pe != null && pe.SelectExecuteTarget()) {
				uc.GetComponent<UnitBehaviorTreeMsgCenter>().PostAIMessage("Execute", null);
				_ease.StartEasing(1f, SCB.SCBEase.EaseType.linear);
				return;
			}
			string last = uc.ActionMgr.ActiveActionCategory.LastAction;
			// No pickup while the unit's last action was a roll or a fast move.
			if (last.Equals("roll") || last.Equals("movefast")) {
				return;
			}
		}
		if (!_ease.IsFinished) {
			return;
		}
		if (currentPickup != null && availablePickups.Count > 0) {
			Pickup(currentPickup);
		}
	}

	private void Pickup(IItemPickUp current) {
		current.Highlight(false);
		// Looks the pickup up by value; a pickup no longer in the dictionary gives a default pair
		// with a null key and stops here.
		var kv = availablePickups.FirstOrDefault(m => m.Value == current);
		if (kv.Key == null || kv.Value == null) {
			return;
		}
		
		availablePickups.Remove(kv.Key);
		
		current.TriggerUnitController = uc;
		if (current is Gear gear) {
			uc.Gear.Add(gear);
		}
		current.OnPickUp();
		sound.Post(uc.gameObject);
		_ease.StartEasing(0.15f, SCB.SCBEase.EaseType.linear);
		if (current.ShowSfx) {
			ShowDivineLight();
		}
		// Only the outline is removed here; the next candidate is chosen at the next trigger event
		// that calls UpdatePickupPriority.
		ClearCurrent();
		
		InputMgr.shared.ClearButtonDown("Interact");
	}

	public void PickUp(GameObject go, int exchangeWeaponIndex = -1) {
		if (!_ease.IsFinished || pushController.IsPushing) {
			// Prevent pick up a unit and an object at the same time.
			return;
		}

		var pickup = go.GetComponentInChildren<IItemPickUp>();
		// Searches children first, then parents.
		pickup = pickup == null ? go.GetComponentInParent<IItemPickUp>() : pickup;
		if (pickup == null) {
			return;
		}
		
		IWeapon weapon;
		IItem item = null;
		var isItemPickupMount = false;
		
		weapon = go.GetComponentInChildren<IWeapon>();
		if (weapon != null) {
			// A weapon is added at exchangeWeaponIndex (-1 by default) and always counts as
			// mounted.
			uc.Weapons.AddWeapon(weapon, exchangeWeaponIndex);
			PlayerIntroduction.TryTutorial(PlayerIntroduction.Category.ChangeWeapon, "Tutorial2", go.transform.position);
			if (weapon.CategoryName.Equals("Hammer")) {
				PlayerIntroduction.TryTutorial(PlayerIntroduction.Category.HammerBreakStone, "HammerBreakStone", go.transform.position);	//嘗試顯示教學
			}
			isItemPickupMount = true;
		}
		else {
			item = go.GetComponentInChildren<IItem>();
			item = item == null ? go.GetComponentInParent<IItem>() : item;
			if (item != null) {
				// Items destroyed after pickup only get their manager set; other items are added
				// to the inventory, and whether that succeeds decides if the object counts as
				// mounted.
				if (pickup.DestroyAfterPickup) {
					item.Mgr = uc.Items;
				} else {
					isItemPickupMount = uc.Items.AddItem(item, true);
				}
			}
		}

		if (weapon != null || item != null) {
			MessageCenter.shared.SendMessage("PLAYER_PICKUP", weapon);
		}

		sound.Post(uc.gameObject);
		pickup.TriggerUnitController = uc;
		pickup.OnPickUp();
		// An item that was not mounted is set active again after OnPickUp, so it remains in the
		// world.
		if (item != null && !isItemPickupMount) {
			go.SetActive(true);
		}
		Unlocked.Add(go.name);
		if (pickup.DestroyAfterPickup) {
			Destroy(go);
		}
		else if (pickup.Equippable & isItemPickupMount) {
			go.transform.SetParent(transform);
		}
		_ease.StartEasing(0.15f, SCB.SCBEase.EaseType.linear);
		InputMgr.shared.ClearButtonDown("Interact");
	}

	private void ClearCurrent() {
		if (currentPickup != null && currentPickup.Renderer && OutlineEffect.Instance) {
			OutlineEffect.Instance.RemoveOutline(currentPickup.Renderer);
		}
		currentPickup = null;
	}
	
	private void UpdatePickupPriority() {
		// Clears the previous outline first, so this method leaves at most one renderer outlined.
		ClearCurrent();
		// Drops entries whose collider has been destroyed or whose pickup is null.
		var sortedColliders = 
			availablePickups.Where(m => m.Key && m.Value != null)
			.OrderByDescending(m => m.Value.PickUpPriority);
		if (sortedColliders.Any()) {
			// Example: priorities 2, 2 and 1 give maxP 2; the two entries with priority 2 are
			// ordered by Compare, and the first becomes current.
			var maxP = sortedColliders.Max(m => m.Value.PickUpPriority);
			var result =
				sortedColliders.Where(m => m.Value.PickUpPriority == maxP)
					.OrderBy(m => m, this);
			currentPickup = result.First().Value;
		}

		foreach (var pickup in availablePickups.Values.Where(m => m != currentPickup)) {
			pickup.Highlight(false);
		}
		if (currentPickup != null 
		    && currentPickup.Highlight(true) && currentPickup.Renderer && OutlineEffect.Instance) 
		{
			OutlineEffect.Instance.AddOutline(currentPickup.Renderer);
			OutlineEffect.Instance.ToggleBorder(currentPickup.HighlightMode == HighlightMode.OutlineFilled);
		}
		// Rebuilds the dictionary from the filtered query, which permanently drops destroyed
		// colliders and null pickups.
		availablePickups = sortedColliders.ToDictionary(m => m.Key, m => m.Value);
	}

	/// <summary>
	/// Sorts by how closely each pickup's direction from the unit matches the movement direction,
	/// largest dot product first; only x and y are used. Example: moving right (1,0), a pickup
	/// straight right scores 1 and one straight left scores -1, so the right one comes first. With
	/// zero movement every score is 0.
	/// </summary>
	public int Compare(KeyValuePair<Collider2D, IItemPickUp> x, KeyValuePair<Collider2D, IItemPickUp> y) {
		Vector2 inputDirection = uc.UnitMovementDirection; 
		Vector3 pos=uc.transform.position;
		Vector3 xCollider = Vector3.Normalize(x.Key.bounds.center - pos);
		Vector3 yCollider = Vector3.Normalize(y.Key.bounds.center - pos);
		return Vector2.Dot(inputDirection, yCollider).CompareTo(Vector2.Dot(inputDirection, xCollider));
	}

	public void ShowDivineLight() {
		// No light is spawned while this object is inactive in the hierarchy.
		if (!gameObject.activeInHierarchy) {
			return;
		}
		GameObject light 
			= Instantiate(DivineLight, transform.position, Quaternion.identity);
		if (light) {
			var anim = light.GetComponent<Spine.Unity.SkeletonAnimation>();
			if (anim) {
				// Flashes the player when the animation fires its shine event; the light is
				// destroyed after 3 s either way.
				anim.AnimationState.Event += (entry, ev) => {
					if (ev.Data.Name.Equals("shine")) {
						UnitUtility.FlashPlayer();
					}
				};
			}
			Destroy(light, 3f);
		}
	}

	[Serializable]
	private class UnlockedArray {
		public string[] Items;
	}
}
