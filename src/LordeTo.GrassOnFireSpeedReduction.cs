/*
 * Slows enemy units while their tread colliders are inside burning-grass triggers, applying the
 * penalty once per unit even when fire zones overlap. A static list of (zone, unit) pairs, shared
 * by every instance, records each overlap. The penalty is applied when a unit's first pair is
 * added and undone when its last pair is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVan;
using UnityEngine;
namespace LordeTo
{
	public class GrassOnFireSpeedReduction : Marsh
	{
		private static List<KeyValuePair<GameObject, UnitController>> map;

		static GrassOnFireSpeedReduction()
		{
			GrassOnFireSpeedReduction.map = new List<KeyValuePair<GameObject, UnitController>>();
		}

		private void Start()
		{
			base.UnitMoveSpeedReduction = 0.5f;
		}

		protected override void OnTriggerEnter2D(Collider2D collision)
		{
			if (!base.IsValid(collision))
			{
				return;
			}
			UnitController componentInParent = collision.GetComponentInParent<UnitController>();
			KeyValuePair<GameObject, UnitController> pair = new KeyValuePair<GameObject, UnitController>(base.gameObject, componentInParent);
			if (GrassOnFireSpeedReduction.map.Contains(pair))
			{
				return;
			}
			// Only a unit's first zone applies the penalty: entering a second overlapping zone
			// adds a pair but no second -0.5.
			if (GrassOnFireSpeedReduction.map.Count((KeyValuePair<GameObject, UnitController> m) => m.Value == componentInParent) == 0)
			{
				componentInParent.AddUnitProperty("IncreaseMoveSpeed", -base.UnitMoveSpeedReduction);
			}
			GrassOnFireSpeedReduction.map.Add(pair);
		}

		protected override void OnTriggerExit2D(Collider2D collision)
		{
			if (!base.IsValid(collision))
			{
				return;
			}
			UnitController componentInParent = collision.GetComponentInParent<UnitController>();
			// A false result means this pair was never recorded, so nothing is restored.
			if (!GrassOnFireSpeedReduction.map.Remove(new KeyValuePair<GameObject, UnitController>(base.gameObject, componentInParent)))
			{
				return;
			}
			// Speed is restored only once the unit has left every zone.
			if (GrassOnFireSpeedReduction.map.Count((KeyValuePair<GameObject, UnitController> m) => m.Value == componentInParent) == 0)
			{
				componentInParent.AddUnitProperty("IncreaseMoveSpeed", base.UnitMoveSpeedReduction);
			}
		}

		protected override bool IsValid(Collider2D collision)
		{
			return collision.gameObject.layer == LayerMask.NameToLayer("UnitTread") && collision.GetComponentInParent<UnitController>() && collision.GetComponentInParent<UnitController>().gameObject.layer == LayerMask.NameToLayer("EnemyUnit");
		}
	}
}
