/*
 * Provides event handlers that act on the local player or on an assigned target and behavior tree.
 * The local player is the unit UnitMgr returns for the network client index. Both healing handlers
 * refill health and energy; one also spawns a short-lived effect, and the other sets the tree's
 * condition variable to true.
 */
using BehaviorDesigner.Runtime;
using UnitSpawn;
using UnityEngine;
using Mivador;
using SeldaVan;

public class InGameEvents : MonoBehaviour
{
	public GameObject PraySfx;
	public const string PauseGame = "PAUSE_GAME";

	public GameObject Target
	{
		get;
		set;
	}

	public BehaviorTree Tree
	{
		get;
		set;
	}

	public string ConditionVar
	{
		get;
		set;
	}

	protected void ShowFx(Vector3 position)
	{
		GameObject fx = UnityEngine.Object.Instantiate(PraySfx, position, Quaternion.identity);
		if (fx)
		{
			// The spawned effect removes itself after three seconds.
			UnityEngine.Object.Destroy(fx, 3f);
		}
	}

	public void PrayBeforeSacredStatue()
	{
		UnitController player = GetPlayer<UnitController>();
		if ((bool)player)
		{
			player.CurrentHP = player.HPMAX;
			player.CurEnergyCount = player.MaxEnergyCount;
			ShowFx(player.transform.position);
		}
	}

	public void DrinkSpringWater()
	{
		UnitController player = GetPlayer<UnitController>();
		if ((bool)player)
		{
			player.CurrentHP = player.HPMAX;
			player.CurEnergyCount = player.MaxEnergyCount;
			// After healing, this also flags the behavior tree through ConditionVar, when both are
			// set.
			SetBehaviorVariable();
		}
	}

	public void EnableCamera()
	{
		CameraFollower.active.enabled = true;
	}

	public void SendMessageToPlayer(string message)
	{
		GameObject unit = UnitMgr.shared.GetUnit(GameNetWorkMgr.shared.ClientIndex);
		if ((bool)unit)
		{
			unit.SendMessage(message);
		}
	}

	public void SendMessageToTarget(string message)
	{
		if ((bool)Target)
		{
			Target.SendMessage(message);
		}
		else
		{
			// A missing target only logs an error; no message is sent.
			Debug.LogErrorFormat("failed to send {0} to empty target!", new object[1] { message });
		}
	}

	public void SetBehaviorVariable()
	{
		// Nothing is written unless there is a tree and a non-empty variable name.
		if ((bool)Tree && !string.IsNullOrEmpty(ConditionVar))
		{
			Tree.SetVariableValue(ConditionVar, true);
		}
	}

	public static T GetPlayer<T>() where T : Component
	{
		GameObject unit = UnitMgr.shared.GetUnit(GameNetWorkMgr.shared.ClientIndex);
		if (unit != null)
		{
			return unit.GetComponent<T>();
		}
		// Returns null when there is no unit for the client index. GetComponent also gives null
		// when the unit lacks T.
		return default(T);
	}
}
