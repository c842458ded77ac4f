/*
 * Consumable that drops count heavy objects onto a spot distance units in front of the user. Each
 * object starts 3 units above a random point within offset of that spot, with physics,
 * SpaceArrangement and its shadow switched off. An aim marker shows the landing point. After a
 * short wait the object tweens down, regains physics near the end of the fall, and on landing
 * turns its components back on and spawns a landing effect.
 */
using System;
using UnityEngine;

namespace NorviLor;

public class PickupHeavyItems : ItemBase
{
	[SerializeField]
	private int count = 3;

	[SerializeField]
	private float distance = 0.3f;

	[SerializeField]
	private float offset = 0.3f;

	[SerializeField]
	private float delay = 0.3f;

	[SerializeField]
	private GameObject prefab;

	[SerializeField]
	private GameObject sfx;

	[SerializeField]
	private GameObject aim;

	public override bool OnConsumeBtnDown()
	{
		Vector3 direction = SCBUtility.UnitUtility.Oritation2Direction(base.UC.Orientation);
		Vector3 spawnPos = base.UC.transform.position + direction * distance;
		// Spawned objects are parented under the current area when there is one, otherwise at the
		// scene root.
		Transform parent = (LordeTo.Area.Current ? LordeTo.Area.Current.transform : null);
		Mivador.Singleton<Mivador.CoroutineUtil>.shared.StartCoroutine(CoCreateAll(spawnPos, parent));
		return true;
	}

	private System.Collections.IEnumerator CoCreateAll(Vector3 pos, Transform parent)
	{
		// Each item gets its own coroutine, and starts are staggered by a random 0.01 to 0.2
		// seconds.
		for (int i = 0; i < count; i++)
		{
			Mivador.Singleton<Mivador.CoroutineUtil>.shared.StartCoroutine(CoCreateItem(pos, parent));
			yield return new WaitForSeconds(UnityEngine.Random.Range(0.01f, 0.2f));
		}
	}

	private System.Collections.IEnumerator CoCreateItem(Vector3 pos, Transform parent)
	{
		// This is a random point within offset of the spot. The landing position stays in
		// position, and only startPos is raised by 3 units.
		Vector3 startPos = (Vector3)UnityEngine.Random.insideUnitCircle * offset + pos;
		Vector3 position = startPos;
		// Every renderer keeps the sorting order of the landing point for the whole fall.
		int sortingOrder = SpaceArrangementUtil.Position2SortingOrder(position);
		float y = startPos.y;
		startPos.y += 3f;
		GameObject gameObject = UnityEngine.Object.Instantiate(prefab, parent);
		gameObject.transform.position = startPos;
		Rigidbody2D bodyItem = gameObject.GetComponentInChildren<Rigidbody2D>();
		if ((bool)bodyItem)
		{
			bodyItem.simulated = false;
		}
		SpaceArrangement[] spaces = gameObject.GetComponentsInChildren<SpaceArrangement>();
		SpaceArrangement[] array = spaces;
		foreach (SpaceArrangement spaceArrangement in array)
		{
			spaceArrangement.enabled = false;
		}
		Transform shadow = null;
		Renderer[] componentsInChildren = gameObject.GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in componentsInChildren)
		{
			renderer.sortingOrder = sortingOrder;
			if (renderer.name.Equals("shadow", StringComparison.InvariantCultureIgnoreCase))
			{
				shadow = renderer.transform;
			}
		}
		if ((bool)shadow)
		{
			shadow.gameObject.SetActive(value: false);
		}
		GameObject aimEffect = UnityEngine.Object.Instantiate(aim, position, Quaternion.identity);
		yield return new WaitForSeconds(0.433f);
		// The object falls back to the landing height over 0.3 seconds, easing in so that it
		// speeds up. On a Pushable, the tween id is stored as FreeFall until the fall ends.
		LTDescr lTDescr = LeanTween.moveY(gameObject, y, 0.3f);
		lTDescr.setEaseInQuad();
		LordeTo.Pushable component = gameObject.GetComponentInChildren<LordeTo.Pushable>();
		if ((bool)component)
		{
			component.FreeFall = lTDescr.id;
		}
		lTDescr.setOnUpdate(delegate(float val)
		{
			// Past 65% of the tween the body is simulated again as kinematic. It becomes dynamic
			// only on completion.
			if ((bool)bodyItem && !bodyItem.simulated && val > 0.65f)
			{
				bodyItem.bodyType = RigidbodyType2D.Kinematic;
				bodyItem.simulated = true;
			}
		});
		lTDescr.setOnComplete((Action)delegate
		{
			// The landing steps (re-enabling SpaceArrangement, the landing sfx and the shadow) run
			// only when a Pushable was found.
			if ((bool)component)
			{
				SpaceArrangement[] array2 = spaces;
				foreach (SpaceArrangement spaceArrangement2 in array2)
				{
					spaceArrangement2.enabled = true;
				}
				if ((bool)bodyItem)
				{
					bodyItem.bodyType = RigidbodyType2D.Dynamic;
				}
				component.FreeFall = null;
				component.Move(Vector2.zero);
				if ((bool)component)
				{
					UnityEngine.Object.Instantiate(sfx, parent).transform.position = position;
					if ((bool)shadow)
					{
						shadow.gameObject.SetActive(value: true);
					}
				}
			}
		});
		// The aim marker is removed as soon as the fall starts, not when the object lands.
		UnityEngine.Object.Destroy(aimEffect);
	}
}
