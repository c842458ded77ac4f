/*
 * Reduces the layer and range filtered list to the single unit with the highest CurrentHP, forcing
 * TargetLayer to "EnemyUnit" before filtering.
 */
using Spine.Unity;
using System.Collections.Generic;

using UnityEngine;
using Mivador;
using NorviLor;
using SeldaVan;

namespace LORVIRAUtility
{
	public class TargetSelectorEnemyUnitHighestHP : TargetSelectorAllUnitsWithLayerID
	{
		public override List<UnitController> Targets {
			get {
				TargetLayer = "EnemyUnit";
				var list = base.Targets;
				var npcHp = 0;
				UnitController enemy = null;
				foreach (var e in list) {
					// The comparison is strict against a start of 0, so ties keep the nearest
					// unit, units at 0 HP or below are never chosen, and the result may be empty.
					if (e.CurrentHP > npcHp) {
						npcHp = e.CurrentHP;
						enemy = e;
					}
				}
				list.Clear ();
				if ( enemy != null ) {
					list.Add (enemy);
				}
				return list;
			}
		}
	}
}
