/*
 * Spawns a shadow prefab under the main camera once a main camera exists. The prefab's camera
 * renders into a screen-sized texture that is fed to the prefab sprite's material as _MainTex2,
 * and the sprite is scaled to cover the main camera's view. LateUpdate keeps the prefab camera's
 * orthographic size and the sprite's scale in step with the main camera, and it retries AutoLoad
 * while no instance exists.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class SpriteShadowAutoLoader : MonoBehaviour
{
	public GameObject Prefab;

	/// <summary>
	/// Static, so one instance is shared by all loaders, and each new load destroys the previous
	/// instance.
	/// </summary>
	private static GameObject _PrefabInstance;

	private Camera _CameraPrefabInstance;

	private RenderTexture _rc;

	private bool _init;

	private Transform _fakeShadow;

	private void Start()
	{
		_rc = new RenderTexture(Screen.width, Screen.height, 16, RenderTextureFormat.ARGB32);
		AutoLoad();
	}

	private void OnDestroy()
	{
		if (_PrefabInstance != null)
		{
			Camera componentInChildren = _PrefabInstance.GetComponentInChildren<Camera>();
			if (componentInChildren != null)
			{
				componentInChildren.targetTexture = null;
			}
			Object.Destroy(_PrefabInstance);
		}
		if (_rc != null)
		{
			Object.Destroy(_rc);
			_rc = null;
		}
	}

	private void LateUpdate()
	{
		if (_PrefabInstance == null)
		{
			_init = false;
			AutoLoad();
			return;
		}
		float aspect = Camera.main.aspect;
		float orthographicSize = Camera.main.orthographicSize;
		_CameraPrefabInstance.orthographicSize = orthographicSize;
		// Example: an orthographic size of 5 and an aspect of 16/9 give a sprite scale of about
		// 17.8 by 10, the world extent of the view.
		_fakeShadow.localScale = new Vector3(aspect * orthographicSize * 2f, orthographicSize * 2f, 1f);
	}

	private bool AutoLoad()
	{
		if (_init)
		{
			return true;
		}
		if (Camera.main != null)
		{
			if (_PrefabInstance != null)
			{
				Object.Destroy(_PrefabInstance);
			}
			_init = true;
			_PrefabInstance = Object.Instantiate(Prefab);
			_PrefabInstance.SetActive(false);
			_CameraPrefabInstance = _PrefabInstance.GetComponentInChildren<Camera>();
			_CameraPrefabInstance.targetTexture = _rc;
			_PrefabInstance.transform.SetParent(Camera.main.transform);
			_PrefabInstance.transform.localPosition = Vector3.zero;
			_CameraPrefabInstance.orthographicSize = Camera.main.orthographicSize;
			_PrefabInstance.SetActive(true);
			SpriteRenderer componentInChildren = _PrefabInstance.GetComponentInChildren<SpriteRenderer>();
			componentInChildren.sharedMaterial.SetTexture("_MainTex2", _rc);
			Vector3 one = Vector3.one;
			one.y = _CameraPrefabInstance.orthographicSize * 2f;
			one.x = one.y * (float)Screen.width / ((float)Screen.height * 1f);
			componentInChildren.gameObject.transform.localScale = one;
			_fakeShadow = componentInChildren.transform;
			return true;
		}
		return false;
	}
}
