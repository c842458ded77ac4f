/*
 * Two Behavior Designer actions that choose destinations on the A* grid graph of the RoomGridGraph
 * found in the owner's parents. AstarGetFleePosition casts a fan of samples away from the target.
 * It keeps the samples with a clear line from the unit, groups neighbouring clear ones, and stores
 * a random point from the largest group. AstarGetNearestPosition offsets a position by a random
 * distance and snaps it to the nearest graph point.
 */
using System.Collections.Generic;

using UnityEngine;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Pathfinding;
using LordeTo;
using System.Linq;

namespace LORVIRABehaviorTree
{
	[TaskCategory("A* Pathfinding")]
	[TaskDescription("Flee from player")]
	public class AstarGetFleePosition : Action {
		public SharedTransform target;
		public SharedVector3 StorePosition;
		public SharedFloat lookAheadDistance = 5f;
		/// <summary>
		/// One-element buffer for the non-allocating raycast, so each ray only reports its first
		/// hit.
		/// </summary>
		RaycastHit2D[] results;
		List<List<Vector3>> nearPosCollectionMul; 
		List<Vector3> nearPosCollectionSingle; 
		/// <summary>
		/// Set in OnStart. When it is null, OnUpdate fails every frame.
		/// </summary>
		GridGraph graph;

		// 單位AI剛切換時被呼叫
		public override void OnStart ()
		{
			// 如果有指定game obj則使用指定obj，否則使用owner(taskList.GameObject)
			var go = GetDefaultGameObject(null);
			var rooms = go.GetComponentInParent<RoomGridGraph> ();
			results = new RaycastHit2D[1];
			nearPosCollectionMul = new List<List<Vector3>> ();
			nearPosCollectionSingle = new List<Vector3> ();
			// Needs both the room component and an active AstarPath; otherwise an error is logged
			// and graph is not assigned.
			if ( rooms && AstarPath.active ) {
				graph = rooms.Graph;
			} else {
				Debug.LogErrorFormat ("Flee: fail to get Area component in parent: {0}", go.name);
			}
		}

		// 做實際工作部分，每Frame都被呼叫
		public override TaskStatus OnUpdate ()
		{
			if ( target.Value == null || graph == null ) {
				return TaskStatus.Failure;
			}

			// Vector to store designatedpoint of desertedplace
			Vector3 dp, awayDir;

			// get the direction away from player
			awayDir = transform.position - target.Value.position;
			// If the unit and the target share a position, this vector is zero and every sample
			// collapses onto the unit's own position.
			awayDir.Normalize ();

			// 遠離目標的不同角度圍角
			float startAngle = -120f, endAngle = 120f, increase = 10;

			dp = target.Value.position;

			int mask = LayerMask.GetMask("Default", "Obstacle", "ProgrammableObstacle", "Destructible");
			ContactFilter2D filter;
			filter = new ContactFilter2D() { useTriggers = false};
			filter.SetLayerMask(mask);

			nearPosCollectionMul.Clear ();
			nearPosCollectionSingle.Clear ();
			// Runs from -120° to 120° in 10° steps, giving 25 samples that cover 240° centred on
			// the away direction.
			for (float i = startAngle; i <= endAngle; i+=increase) {
				// get the designated quaternion and use it to rotate a point away from the player
				Quaternion rotation		= Quaternion.AngleAxis (i, Vector3.forward);
				// For example, with a look-ahead of 5 the sample lies 5 units from the unit along
				// the rotated direction.
				Vector3 destinationPoint= transform.position + rotation * awayDir * lookAheadDistance.Value;

				// 取得網格上離目標點最近的座標
				dp	= graph.GetNearest(destinationPoint).clampedPosition;

				// 發射射線到可行走範圍，射線允許穿過觸發器
				var results = Physics2D.Raycast (transform.position, dp - transform.position, filter, 
					this.results, lookAheadDistance.Value);

				// there is no wall between unit and nearPosition
				if (results == 0 || !this.results.Any(m=>m.distance > 0f)) {
					// A sample counts as clear when nothing is hit, or when the stored hit has
					// zero distance, as happens when the ray starts inside a collider.
					nearPosCollectionSingle.Add (dp);

				} else if (nearPosCollectionSingle.Count > 0) {

					// A blocked sample closes the current run. The run is copied so that each
					// group holds only neighbouring clear angles.
					nearPosCollectionMul.Add (new List<Vector3> (nearPosCollectionSingle));
					nearPosCollectionSingle.Clear ();
				}
			}

			if (nearPosCollectionSingle.Count > 0) {
				// The last run is added without a copy; both lists are cleared at the start of the
				// next update.
				nearPosCollectionMul.Add (nearPosCollectionSingle);
			}
				

			// Picks the group with the most points. The comparison is strict, so a tie keeps the
			// earlier group, the one closer to -120°.
			int maxCountIndex = 0, maxGroupIndex = 0;
			for (int j = 0; j < nearPosCollectionMul.Count; j++) {
				if (nearPosCollectionMul [j].Count > maxCountIndex) {
					maxCountIndex = nearPosCollectionMul [j].Count;
					maxGroupIndex = j;
				}
			}

			// 没有这样的点
			if (nearPosCollectionMul.Count == 0) {
				return TaskStatus.Failure;
			}

			// The integer overload excludes the upper bound, so the index is always valid.
			int ran = UnityEngine.Random.Range (0, nearPosCollectionMul [maxGroupIndex].Count);
			dp = nearPosCollectionMul [maxGroupIndex] [ran];

			// 目标点离自身的距离必须大于前瞻距离的0.5倍
			if (Vector2.Distance (dp, transform.position) < lookAheadDistance.Value * 0.5f) {
				// For example, a look-ahead of 5 rejects points closer than 2.5.
				return TaskStatus.Failure;
			}

			StorePosition.Value	= dp;
			return TaskStatus.Success;
		}

	}

	[TaskCategory("A* Pathfinding")]
	public class AstarGetNearestPosition : Action
	{
		public SharedVector3 Position;
		public SharedVector2 Range;
		public SharedVector3 Result;

		/// <summary>
		/// 以Position為中心,在Range給定的距離區間(x為下限,y為上限)內取一隨機距離,
		/// 並以隨機方向偏移得到一個座標,再取得房間網格上離該座標最近的位置。
		/// </summary>
		/// <returns>找到所屬房間網格時返回Success,否則返回Failure。</returns>
		public override TaskStatus OnUpdate ()
		{
			// The room is looked up on every update rather than cached.
			var rooms = gameObject.GetComponentInParent<RoomGridGraph> ();
			if ( rooms ) {
				Vector3 target = this.Position.Value;
				float d = UnityEngine.Random.Range (Range.Value.x, Range.Value.y);
				// When d is not positive, for example with a Range of (0,0), the position is only
				// snapped to the graph.
				if ( d > 0f ) {
					// The integer overload yields whole degrees from 0 to 359.
					Quaternion r = Quaternion.AngleAxis (UnityEngine.Random.Range (0, 360), Vector3.back);
					target += r * Vector3.right * d;
				}
				Result.Value = rooms.Graph.GetNearest (target).clampedPosition;
				return TaskStatus.Success;
			} else {
				return TaskStatus.Failure;
			}
		}
	}
}
