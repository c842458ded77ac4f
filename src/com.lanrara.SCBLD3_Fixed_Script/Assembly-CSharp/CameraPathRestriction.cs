/*
 * While enabled, this takes over the main camera: it disables the player's CameraFollower, and
 * each LateUpdate lerps the camera toward the point of Area closest to the player. CoRestrict
 * waits for a main camera and a Player-tagged object. It can snap the camera into the area and
 * disable a ScreenBlendWithPenetrate on the camera. OnDisable restores both and clears target, so
 * the next enable searches again.
 */
using System.Collections;
using UnityEngine;

public class CameraPathRestriction : MonoBehaviour
{
	[SerializeField]
	private float lerpSpeed = 3;
	[SerializeField]
	private bool resetOnEnable = true;
	[SerializeField]
	private bool disableScreenBlend = true;
	private ScreenBlendWithPenetrate blend;
	/// <summary>
	/// Only this object's position is added to the box; its rotation and scale are ignored.
	/// </summary>
	public Bounds Area;
	private CameraFollower follower;
	private Transform mainCamera;
	private Transform target;

	private IEnumerator CoFindMainCamera()
	{
		while (!Camera.main)
		{
			yield return null;
		}
		mainCamera = Camera.main.transform;
	}
	private IEnumerator CoRestrict()
	{
		if (!mainCamera)
		{
			yield return StartCoroutine(CoFindMainCamera());
		}
		// Polls once per frame until a Player-tagged object exists; LateUpdate does nothing until
		// then.
		while (!target)
		{
			GameObject player = GameObject.FindWithTag("Player");
			if (player)
			{
				target = player.transform;
				follower = player.GetComponent<CameraFollower>();
				if (follower)
					follower.enabled = false;
				if (resetOnEnable)
				{
					Bounds area = Area;
					area.center += transform.position;
					Vector3 p = area.ClosestPoint(target.position);
					p.z = mainCamera.position.z;
					mainCamera.position = p;
				}
			}
			yield return null;
		}
		if (disableScreenBlend)
		{
			blend = Camera.main.GetComponent<ScreenBlendWithPenetrate>();
			if (blend)
			{
				blend.enabled = false;
			}
		}
	}
	private void OnEnable()
	{
		StartCoroutine(CoRestrict());
	}

	private void OnDisable()
	{
		target = null;
		if (follower)
			follower.enabled = true;
		if (disableScreenBlend && blend)
			blend.enabled = true;
	}

	private void LateUpdate()
	{
		if (!target || !mainCamera) return;
		Bounds area = Area;
		area.center += transform.position;
		Vector3 pos = area.ClosestPoint(target.position);
		pos.z = mainCamera.position.z;
		mainCamera.position = Vector3.Lerp(mainCamera.position, pos, Time.deltaTime * lerpSpeed);
	}

	private void OnDrawGizmos()
	{
		Bounds area = Area;
		area.center += transform.position;
		Gizmos.color = Color.cyan;
		Gizmos.DrawWireCube(area.center, area.size);
	}
}
