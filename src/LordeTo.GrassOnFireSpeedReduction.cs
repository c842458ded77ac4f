/*
 * Slows enemy units that walk on burning grass by 0.5 of move speed. A static map shared by every
 * tile records which unit each tile holds, and a tile holds at most one unit. The slowdown is
 * applied when the first tile takes a unit and removed when its last tile lets it go. So a unit
 * standing on several tiles is slowed only once.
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
		/// <summary>
		/// Shared across all instances. A tile that is destroyed while it still holds a unit keeps
		/// its entry here.
		/// </summary>
		private static Dictionary<GameObject, UnitController> map;

		static GrassOnFireSpeedReduction()
		{
			GrassOnFireSpeedReduction.map = new Dictionary<GameObject, UnitController>();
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
			// A tile that already holds a unit ignores any other unit entering it.
			if (GrassOnFireSpeedReduction.map.ContainsKey(base.gameObject))
			{
				return;
			}
			UnitController componentInParent = collision.GetComponentInParent<UnitController>();
			// Example: a unit enters tiles A and B. A finds no entry for the unit and applies
			// −0.5, while B sees the unit in A's entry and adds nothing.
			if (GrassOnFireSpeedReduction.map.Count((KeyValuePair<GameObject, UnitController> m) => m.Value == componentInParent) == 0)
			{
				componentInParent.AddUnitProperty("IncreaseMoveSpeed", -base.UnitMoveSpeedReduction);
			}
			GrassOnFireSpeedReduction.map.Add(base.gameObject, componentInParent);
		}

		protected override void OnTriggerExit2D(Collider2D collision)
		{
			if (!base.IsValid(collision))
			{
				return;
			}
			if (!GrassOnFireSpeedReduction.map.ContainsKey(base.gameObject))
			{
				return;
			}
			UnitController componentInParent = collision.GetComponentInParent<UnitController>();
			// Only the unit this tile recorded can release it.
			if (GrassOnFireSpeedReduction.map[base.gameObject] != componentInParent)
			{
				return;
			}
			GrassOnFireSpeedReduction.map.Remove(base.gameObject);
			// Continuing the example: leaving A still finds B's entry, so no restore happens.
			// Leaving B finds none and adds the 0.5 back.
			if (GrassOnFireSpeedReduction.map.Count((KeyValuePair<GameObject, UnitController> m) => m.Value == componentInParent) == 0)
			{
				componentInParent.AddUnitProperty("IncreaseMoveSpeed", base.UnitMoveSpeedReduction);
			}
		}

		protected override bool IsValid(Collider2D collision)
		{
			// A collider counts only if it is on the UnitTread layer and its parent UnitController
			// is on the EnemyUnit layer.
			return collision.gameObject.layer == LayerMask.NameToLayer("UnitTread") && collision.GetComponentInParent<UnitController>() && collision.GetComponentInParent<UnitController>().gameObject.layer == LayerMask.NameToLayer("EnemyUnit");
		}
	}
}
