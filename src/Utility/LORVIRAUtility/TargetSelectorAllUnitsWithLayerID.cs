/*
 * Narrows the base selector's nearest-first list to units on TargetLayer within WithRange of this
 * object. It edits and returns the base's shared list.
 */
using Spine.Unity;
using System.Collections.Generic;

using UnityEngine;
using Mivador;
using NorviLor;
using SeldaVan;

namespace LORVIRAUtility
{
	public class TargetSelectorAllUnitsWithLayerID : TargetSelectorBase
	{
		public string TargetLayer = "EnemyUnit";
		public float WithRange = 100f;
		
		public override List<UnitController> Targets {
			get {
				var list = base.Targets;
				var i = list.Count;
				var layer = LayerMask.NameToLayer (TargetLayer);
				// Walks backward, so RemoveAt never skips an entry, and the nearest-first order is
				// kept.
				while (i-- > 0) {
					if (list [i].gameObject.layer != layer || Vector2.Distance(list [i].transform.position, transform.position) > this.WithRange) {
						list.RemoveAt (i);
					}
				}
				return list;
			}
		}
	}
}
