/*
 * A Behavior Designer action that, on task start, spawns Prefab at a unit's position and destroys
 * the copy after AutoDestroyDelay seconds. The copy is rotated so that DefaultOrientation points
 * along the unit's facing.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using SeldaVan;
using UnityEngine;

namespace NorviLor;

public class CreateUnitFx : Action
{
	[BehaviorDesigner.Runtime.Tasks.Tooltip("特效的默认朝向，会根据单位朝向进行旋转")]
	public SharedVector3 DefaultOrientation = Vector3.right;

	public SharedFloat AutoDestroyDelay = 5f;

	public SharedGameObject Unit;

	public SharedGameObject Prefab;

	public override void OnStart()
	{
		Vector3 position = Vector3.zero;
		Quaternion rotation = Quaternion.identity;
		GameObject defaultGameObject = GetDefaultGameObject(Unit.Value);
		position = defaultGameObject.transform.position;
		UnitController component = defaultGameObject.GetComponent<UnitController>();
		if ((bool)component)
		{
			Vector2 direction = SCBUtility.UnitUtility.Oritation2Direction(component.Orientation);
			// FromToRotation turns DefaultOrientation onto the facing direction: with the default
			// right vector and a unit facing left, the result is a 180-degree turn. A unit without
			// a UnitController keeps the identity rotation.
			rotation = Quaternion.FromToRotation(DefaultOrientation.Value, (Vector3)direction);
		}
		if ((bool)Prefab.Value)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(Prefab.Value, position, rotation);
			UnityEngine.Object.Destroy(gameObject, AutoDestroyDelay.Value);
		}
	}
}
