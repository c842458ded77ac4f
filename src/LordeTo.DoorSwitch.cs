/*
 * Sets up a switch-operated door for one direction. Start passes the lowercase direction name to
 * the behaviour tree as "prefix" and plays the "<prefix>_wait" animation. It also maps child
 * colliders named "collider_<dir>" to their direction and disables the one facing the opposite
 * way. Unlock disables the interaction and the collider for the switch's own direction. SetDir
 * only has an effect before Start runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using ProceduralDungeon;
using LordeTo;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Tilemaps;
namespace LordeTo
{
	[RequireComponent(typeof(Interaction), typeof(BehaviorDesigner.Runtime.BehaviorTree))]
	public class DoorSwitch : MonoBehaviour
	{
		[SerializeField]
		private Door.Dir m_dir;

		[SerializeField]
		private Collider2D blockCollider;

		private Interaction interact;

		private SkeletonAnimation spine;

		private Dictionary<Door.Dir, Collider2D> colliders;

		private void Start()
		{
			BehaviorDesigner.Runtime.BehaviorTree component = base.GetComponent<BehaviorDesigner.Runtime.BehaviorTree>();
			string text = this.m_dir.ToString().ToLower();
			component.SetVariableValue("prefix", text);
			Room componentInParent = base.GetComponentInParent<Room>();
			this.interact = base.GetComponent<Interaction>();
			this.spine = base.GetComponentInChildren<SkeletonAnimation>();
			this.spine.AnimationName = string.Format("{0}_wait", text);
			// The text after the first underscore is parsed as a Door.Dir, ignoring case. Two
			// colliders for the same direction make ToDictionary throw, and so does a name that
			// doesn't parse.
			this.colliders = base.GetComponentsInChildren<Collider2D>().Where((Collider2D m) => m.name.StartsWith("collider_")).ToDictionary((Collider2D m) => (Door.Dir)Enum.Parse(typeof(Door.Dir), m.name.Split(new char[]
			{
				'_'
			})[1], true), (Collider2D m) => m);
			// Throws if there is no collider for the opposite direction.
			this.colliders[Door.ToOpposite(this.m_dir)].enabled = false;
		}

		public void Unlock()
		{
			this.interact.enabled = false;
			this.colliders[this.m_dir].enabled = false;
		}

		public void SetDir(Door.Dir dir)
		{
			this.m_dir = dir;
		}

		public void ShowHiddenBlocks()
		{
		}
	}
}
