/*
 * Forces the main camera, cached at Awake, to OrthographicSize every frame, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ZoomCamera : MonoBehaviour 
{
	Camera _cam;
	public float OrthographicSize = 5;

	void Awake () 
	{
		_cam = Camera.main;
	}

	void Update () 
	{
		_cam.orthographicSize = OrthographicSize;
	}
}
