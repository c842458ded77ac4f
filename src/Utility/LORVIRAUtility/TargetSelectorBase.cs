/*
 * Builds the target list from UnitMgr's alive client units, sorted nearest-first from this
 * transform. The list returned by one read is emptied at the start of the next read.
 */
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using Mivador;
using UnitSpawn;
using SeldaVan;

namespace LORVIRAUtility
{
	public class TargetSelectorBase : MonoBehaviour, ITargetSelector
	{
		protected List<UnitController> _List = new List<UnitController> ();

		public virtual List<UnitController> Targets {
			get {
				_List.Clear ();
				_List.AddRange (Singleton<UnitMgr>.shared.ListMyClientUnit.Where (e => e.Alive).ToList ());
				// Replaces _List with a new sorted list instead of reordering it in place.
				_List = _List.OrderBy (e => Vector2.Distance (e.transform.position, transform.position)).ToList ();
				return _List;
			}
		}
	}
}
