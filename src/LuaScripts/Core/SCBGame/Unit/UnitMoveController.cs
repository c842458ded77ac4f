/*
 * Moves a unit along a node path from UnitNavigation, walked in Update at Speed units per second,
 * or by direct offsets through UnitMove(Vector3), which also turns the unit to face its motion.
 * Path following halts while Pause is set and ends when the path is cleared.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace SeldaVan
{
	public class UnitMoveController : MonoBehaviour
	{
		public Single Speed = 1.0f;
		private List<UnitNavigationNode> nodes = new List<UnitNavigationNode>();
		UnitController _ctrl;
		UnitActionMgr _actionMgr;

		void Awake()
		{
			_ctrl = this.GetComponent<UnitController>();
			_actionMgr = this.GetComponent<UnitActionMgr>();
		}

		/// <summary>
		/// Returns false without touching the current path when no tile map is active; otherwise it
		/// replaces the path and resumes.
		/// </summary>
		public bool UnitMove(Vector3 from, Vector3 to)
		{
			if (Mivador.CurrentBaseT<TileMapMgr>.current == null)
				return false;
			nodes = UnitNavigation.Navigate(from, to, Mivador.CurrentBaseT<TileMapMgr>.current.Data);
			Pause = false;
			return true;
		}

		public bool IsUnitMoving()
		{
			return (nodes.Count > 0);
		}

		/// <summary>
		/// Pause unit movement.
		/// </summary>
		/// <value><c>true</c> if pause; otherwise, <c>false</c>.</value>
		public bool Pause { get; set; }

		/// <summary>
		/// 人物停止移动
		/// </summary>
		public void UnitStop()
		{
			nodes.Clear();
		}

		public void FacePos(Vector3 pos)
		{
			var delta = pos - transform.position;
			_ctrl.UnitMovementDirection = ((Vector2)delta).normalized;
			_ctrl.Orientation = SCBUtility.UnitUtility.Direction2UnitOrientation(
				delta, _actionMgr.ActiveActionCategory.D2O, 0.0f);
		}

		public void FaceGameObject(GameObject go)
		{
			FacePos(go.transform.position);
		}

		/// <summary>
		/// A zero offset is skipped so the unit keeps its last facing.
		/// </summary>
		public void UnitMove(Vector3 deltaPos)
		{
			if (deltaPos.x == 0.0f && deltaPos.y == 0.0f)
				return;
			_ctrl.UnitMovementDirection = ((Vector2)deltaPos).normalized;
			_ctrl.Orientation = SCBUtility.UnitUtility.Direction2UnitOrientation(
				deltaPos, _actionMgr.ActiveActionCategory.D2O, 0.0f);
			transform.Translate(deltaPos);
		}

		void Update()
		{
			if (Pause) return;
			if (nodes.Count == 0)
				return;

			// Distance budget for this frame, spent across as many segments as it covers.
			var s = Speed * Time.deltaTime;
			// Avoid zero moving.
			if (s <= 0)
				return;

			// Should considering it may move many nodes in one frame if Speed is high.
			while (nodes.Count >= 2)
			{
				var node0 = nodes[0];
				var node1 = nodes[1];
				var d = node1.Target - node0.Target;
				var dis = d.magnitude;
				// If there are two closing nodes.
				if (Mathf.Abs(dis) <= 0.0001f)
				{
					nodes.RemoveAt(0);
					continue;
				}
				var dir = d;
				// On a partial segment, node0 is moved toward node1 so the next frame continues
				// from there. Example: s of 1.0 with segments of 0.4 and 1.5 finishes the first
				// and moves 0.6 into the second.
				if (s < dis)
				{
					dir = d * s / dis;
					node0.Target += dir;
					UnitMove(dir);
					break;
				}

				node0.Target = node1.Target;
				UnitMove(dir);
				s -= dis;
				nodes.RemoveAt(0);
			}
			// A single remaining node means the target is reached.
			if (nodes.Count <= 1)
			{
				nodes.Clear();
			}
		}
	}
}
