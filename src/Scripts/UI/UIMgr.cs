/*
 * At Awake, instantiates the UI/WorldSpaceCanvas prefab from Resources if it exists, places it at
 * the origin with unit scale, and keeps it across scene loads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Mivador;

[MRC]
public class UIMgr : MonoBehaviour
{
	private void Awake()
	{
		GameObject gameObject = Resources.Load("UI/WorldSpaceCanvas") as GameObject;
		if (gameObject != null)
		{
			GameObject gameObject2 = Object.Instantiate(gameObject);
			Object.DontDestroyOnLoad(gameObject2);
			RectTransform component = gameObject2.GetComponent<RectTransform>();
			component.position = Vector3.zero;
			component.localScale = Vector3.one;
		}
	}

	void OnSceneUnloaded(Scene scene)
	{
		// Unparents every child of the current world-space canvas so none of them stays attached
		// to the persistent canvas.
		CurrentBaseT<WorldSpaceCanvas>.current.transform.DetachChildren();
	}
	void OnDestroy()
	{
		Debug.Log("ui mgr destroyed");
	}
}
