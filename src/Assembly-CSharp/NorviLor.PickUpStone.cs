/*
 * Throwable stone item with two modes. In Pickup mode, touching the stone throws it at once and
 * destroys the item if the throw event was posted. In TakeAway mode the stone is carried and
 * thrown when the consume button is pressed. A throw targets the nearest enemy within MaxDistance
 * and turns the thrower toward it; without one, it targets a point MaxDistance ahead along the
 * movement direction. The throw-confirm handler is then registered and the throw event is posted
 * with PrefabStone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorviLor;

public class PickUpStone : ItemBase, IAimConfig, IKickable
{
	/// <summary>
	/// Pickup throws on touch; TakeAway keeps the item and shows its count tip.
	/// </summary>
	public enum ThrowMode
	{
		Pickup = 0,
		TakeAway = 1
	}

	public GameObject PrefabStone;

	public float AutoDestroyAfterSeconds = 10f;

	[SerializeField]
	private ThrowMode mode;

	[SerializeField]
	private Renderer m_renderer;

	protected override bool ShowCountTip => mode == ThrowMode.TakeAway;

	public override Renderer Renderer
	{
		get
		{
			return m_renderer;
		}
		protected set
		{
			m_renderer = value;
		}
	}

	private void Start()
	{
		// A zero or negative value leaves the item in place with no timed destruction.
		if (AutoDestroyAfterSeconds > 0f)
		{
			UnityEngine.Object.Destroy(base.gameObject, AutoDestroyAfterSeconds);
		}
		// A Pickup stone with no assigned renderer takes the first renderer among its children,
		// and its rigidbody is set never to sleep.
		if (mode == ThrowMode.Pickup && !Renderer)
		{
			Rigidbody2D component = GetComponent<Rigidbody2D>();
			if ((bool)component)
			{
				component.sleepMode = RigidbodySleepMode2D.NeverSleep;
			}
			Renderer = GetComponentInChildren<Renderer>();
		}
	}

	public override bool OnConsumeBtnDown()
	{
		// Both branches return false; only TakeAway mode throws on press.
		if (mode == ThrowMode.TakeAway)
		{
			Throw(showPickAnim: false);
			return false;
		}
		return false;
	}

	public override bool OnConsumeBtnUp()
	{
		return false;
	}

	/// <summary>
	/// Returns the enemy within range (inclusive straight-line distance) that passes filter, or
	/// null if none qualifies. Enemies whose EnemyType is not None are preferred, then the nearest
	/// by squared distance. For example, a None-type enemy 1 unit away loses to a typed enemy 2.5
	/// units away.
	/// </summary>
	public static GameObject NearestEnemy(Transform center, float range, Func<SeldaVan.UnitController, bool> filter = null)
	{
		List<SeldaVan.UnitController> allEnemies = Mivador.Singleton<UnitSpawn.UnitMgr>.shared.GetAllEnemies((SeldaVan.UnitController m) => (filter == null || filter(m)) && Vector3.Distance(m.transform.position, center.position) <= range);
		allEnemies.Sort(delegate(SeldaVan.UnitController e0, SeldaVan.UnitController e1)
		{
			if (e0.EnemyType == SeldaVan.UnitCategory.None && e1.EnemyType != SeldaVan.UnitCategory.None)
			{
				return 1;
			}
			if (e0.EnemyType != SeldaVan.UnitCategory.None && e1.EnemyType == SeldaVan.UnitCategory.None)
			{
				return -1;
			}
			float value = Vector3.SqrMagnitude(e0.transform.position - center.position);
			float value2 = Vector3.SqrMagnitude(e1.transform.position - center.position);
			return value.CompareTo(value2);
		});
		if (allEnemies.Count <= 0)
		{
			return null;
		}
		return allEnemies[0].gameObject;
	}

	public override void OnPickUp()
	{
		if (mode == ThrowMode.Pickup)
		{
			if (Throw(showPickAnim: true))
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}
		else
		{
			base.OnPickUp();
		}
	}

	public override void OnDropOff()
	{
	}

	/// <summary>
	/// Pickup mode destroys the item after pickup; Radius and MaxDistance are fixed aim settings.
	/// </summary>
	public override bool DestroyAfterPickup => mode == ThrowMode.Pickup;

	public float Radius => 0.1f;

	public float MaxDistance => 3f;

	private bool Throw(bool showPickAnim)
	{
		// Unity's null check catches an item that has already been destroyed by the time this
		// runs.
		if (!this)
		{
			return false;
		}
		// Cancels this item's running coroutines before starting a new throw.
		StopAllCoroutines();
		SeldaVan.UnitController triggerUnitController = TriggerUnitController;
		if ((bool)triggerUnitController.ActionMgr && triggerUnitController.ActionMgr.ActiveActionCategory != null)
		{
			string curAction = triggerUnitController.ActionMgr.ActiveActionCategory.CurAction;
			// No throw while the thrower is already in a pick or throw action, so repeated
			// triggers are refused until that action changes.
			if (curAction.Equals("pick") || curAction.Equals("throw"))
			{
				return false;
			}
		}
		Vector3 target = default(Vector3);
		GameObject gameObject = NearestEnemy(triggerUnitController.transform, MaxDistance);
		if (gameObject != null)
		{
			target = gameObject.transform.position;
			triggerUnitController.UnitMovementDirection = (gameObject.transform.position - triggerUnitController.transform.position).normalized;
			if ((bool)triggerUnitController.ActionMgr && triggerUnitController.ActionMgr.ActiveActionCategory != null)
			{
				triggerUnitController.Orientation = SCBUtility.UnitUtility.Direction2UnitOrientation(triggerUnitController.UnitMovementDirection, triggerUnitController.ActionMgr.ActiveActionCategory.D2O);
			}
		}
		else
		{
			// With no enemy in range, the target lies MaxDistance (3) units along the current
			// movement direction. A zero movement direction puts it at the thrower's own position.
			target = triggerUnitController.transform.position + triggerUnitController.UnitMovementDirection * MaxDistance;
		}
		// Registered before the throw event is posted. Whether the throw counts as made is
		// PostThrowEvent's return value.
		Mivador.Share<Mivador.MessageCenter>.shared.Register("SYSTEM_PLAYER_THROW_ITEM_CONFIRM", OnThrowConsume);
		return PostThrowEvent(target, PrefabStone, showPickAnim);
	}

	public void Destroy()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
