/*
 * Runs the game-over screen. Awake centres the camera on the player. Start detaches the local
 * unit's Spine skeleton into this scene so it stays visible, then waits for any controller button
 * before destroying the unit and loading MainScene.
 */
using System.Collections;
using UnityEngine;
using Rewired;
using SeldaVan;
using Spine.Unity;
using Mivador;
using UnitSpawn;
using UnityEngine.SceneManagement;

public class GameOver : MonoBehaviour
{
	public string MainScene;

	public static bool Success { get; set; }

	private void Awake()
	{
		if (InitTest.Player)
		{
			Camera.main.transform.position = InitTest.Player.transform.position;
		}
	}

	IEnumerator Start()
	{
		var scene = SceneManager.GetActiveScene();
		var unit = Singleton<UnitMgr>.shared.GetUnit(Singleton<GameNetWorkMgr>.shared.ClientIndex);
		if (unit)
		{
			var anim = unit.GetComponentInChildren<SkeletonAnimation>();
			if (anim)
			{
				// MoveGameObjectToScene only accepts root objects, so the skeleton is unparented
				// first.
				anim.transform.SetParent(null);
				SceneManager.MoveGameObjectToScene(anim.gameObject, scene);
			}
		}
		
		yield return new WaitForSeconds(0.5f);

		while (!ReInput.controllers.GetAnyButtonDown())
		{
			yield return null;
		}

		if (unit)
		{
			Destroy(unit);
			// Waits a frame so the deferred destroy finishes before the load.
			yield return null;
		}
		
		LoadingImageEffect.LoadScene(MainScene);
	}
}
