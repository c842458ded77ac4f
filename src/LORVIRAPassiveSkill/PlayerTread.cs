/*
 * Acts as a damage source registered with MessageCenter that drops a hit unit's current HP to
 * zero. Start enables the collider, waits one frame and then registers; OnDestroy unregisters.
 */
using System.Collections;
using LORVIRAUtility;

using UnityEngine;
using Spine.Unity;
using LORVIRABehaviorTree;
using Mivador;

using NorviLor;
using BehaviorDesigner.Runtime;


/// 玩家踩到矛刺後,即視為自殺
namespace SeldaVan
{
	public class PlayerTread : MonoBehaviour, IDamageSource
	{
		[SerializeField]
		private Collider2D collider;

		IEnumerator Start() {
			this.collider.enabled = true;
			yield return null;
			Share<MessageCenter>.shared.Register (this);
		}

		void OnDestroy() {
			Share<MessageCenter>.shared.UnRegister (this);
		}

		public void OnHitTarget (UnitController target, GameObject source)
		{
			// Subtracting current HP from itself gives zero, whatever the value was.
			target.CurrentHP -= target.CurrentHP;
		}
	}
}
