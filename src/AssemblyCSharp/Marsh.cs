/*
 * Slows units that stand in a marsh. On entry it lowers the unit's IncreaseMoveSpeed property by
 * UnitMoveSpeedReduction and attaches an effect; on exit it stops the effect and adds the same
 * amount back. _dict records which units are inside, so a repeated enter does not stack the
 * slowdown and an exit only restores what an enter took.
 */
using System.Collections.Generic;
using SeldaVan;
using UnityEngine;

public class Marsh : MonoBehaviour
{
	public GameObject PrefabEffect;

	public float UnitMoveSpeedReduction = 0.3f;

	public Dictionary<UnitController, GameObject> _dict = new Dictionary<UnitController, GameObject>();

	protected virtual void OnTriggerEnter2D(Collider2D collision)
	{
		if (!IsValid(collision))
		{
			return;
		}
		UnitController componentInParent = collision.GetComponentInParent<UnitController>();
		if (!_dict.ContainsKey(componentInParent))
		{
			if (PrefabEffect != null)
			{
				GameObject gameObject = Object.Instantiate(PrefabEffect);
				_dict[componentInParent] = gameObject;
				gameObject.transform.SetParent(componentInParent.transform);
				gameObject.transform.localPosition = new Vector3(0f, -0.05f, 0f);
			}
			else
			{
				// A null entry still marks the unit as inside when no effect prefab is set.
				_dict[componentInParent] = null;
			}
			// Example: with 0.3 the property changes by -0.3 here and by +0.3 on exit.
			componentInParent.AddUnitProperty("IncreaseMoveSpeed", 0f - UnitMoveSpeedReduction);
		}
	}

	protected virtual void OnTriggerExit2D(Collider2D collision)
	{
		if (!IsValid(collision))
		{
			return;
		}
		UnitController componentInParent = collision.GetComponentInParent<UnitController>();
		if (_dict.ContainsKey(componentInParent))
		{
			try
			{
				GameObject gameObject = _dict[componentInParent];
				if (gameObject != null)
				{
					gameObject.GetComponent<ParticleSystem>().Stop();
				}
			}
			catch
			{
			}
			_dict.Remove(componentInParent);
			componentInParent.AddUnitProperty("IncreaseMoveSpeed", UnitMoveSpeedReduction);
		}
	}

	protected virtual bool IsValid(Collider2D collision)
	{
		// Only trigger colliders named Marsh that belong to a living unit count, and the name is
		// checked on the other collider, not on this object.
		if (!collision.isTrigger || !(collision.name == "Marsh"))
		{
			return false;
		}
		UnitController componentInParent = collision.GetComponentInParent<UnitController>();
		if (!componentInParent || !componentInParent.Alive)
		{
			return false;
		}
		return true;
	}
}
