/*
 * Succeeds when a unit's facing, derived from its Orientation, points toward a given position, and
 * fails otherwise.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using LORVIRAUtility;
using UnityEngine;
using SCBUtility;

namespace SeldaVan
{
	[TaskCategory("LORVIRA/Move")]
	public class IsUnitFacingPosition : Conditional
	{
		public SharedGameObject Unit;

		public SharedVector3 Position;

		private UnitController uc;

		public override void OnStart()
		{
			uc = Unit.Value.GetComponent<UnitController>();
		}

		public override TaskStatus OnUpdate()
		{
			if (uc == null)
			{
				return TaskStatus.Failure;
			}
			if (Check(uc, Position.Value))
			{
				return TaskStatus.Success;
			}
			return TaskStatus.Failure;
		}

		public static bool Check(UnitController unit, Vector3 pos)
		{
			Vector3 a = pos - unit.transform.position;
			// If the facing vector has unit length, a dot product above 0.7 means the position
			// lies within about 45 degrees of it; Vector2.Dot ignores z.
			return Vector2.Dot(UnitUtility.Oritation2Direction(unit.Orientation), a.normalized) > 0.7f;
		}
	}
}
