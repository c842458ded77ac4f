/*
 * Explosion helper that melts nearby ice on Start. After each trigger contact it stops physics
 * collision between its own collider and the collider it touched, one frame later in a coroutine.
 * It skips a pair if either collider is gone by then, and records each ignored pair so that
 * ResetIgnoreCollisions, also run from OnDisable, can re-enable them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ExplodeImpl : MonoBehaviour, IExplode 
{
	Collider2D collider;

	List<Collider2D> ignoredColliders;

	// Use this for initialization
	void Start () 
	{
		collider = GetComponent<Collider2D>();
		ignoredColliders = new List<Collider2D>();

		Utility_BuffHammerHorror.MeltIce(gameObject);
	}

	void OnTriggerEnter2D(Collider2D collision)
    {
		if (collider) {
			StartCoroutine(CoIgnore(collision));
		}
	}

	void OnDisable()
	{
		ResetIgnoreCollisions();
	}

	IEnumerator CoIgnore(Collider2D other){
		yield return null;
		if (!collider || !other) {
			yield break;
		}
		ignoredColliders?.Add(other);
		Physics2D.IgnoreCollision(collider, other);
	}

	public void ResetIgnoreCollisions(){
		if (ignoredColliders == null || ignoredColliders.Count == 0)
		{
			return ;
		}
		foreach (var other in ignoredColliders) 
		{
			if (other) {
				Physics2D.IgnoreCollision(collider, other, false);
			}
		}
		ignoredColliders.Clear();
	}
}
