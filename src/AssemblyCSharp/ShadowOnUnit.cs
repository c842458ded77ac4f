/*
 * Tells units on the player layers that they are in shadow while they stay inside this trigger,
 * and that they left it on exit.
 */
using SeldaVan;
using UnityEngine;

public class ShadowOnUnit : MonoBehaviour
{
	public LayerMask playerMask;

	private void OnTriggerStay2D(Collider2D collision)
	{
		// The layer bit is in the mask exactly when OR-ing it in leaves the mask unchanged.
		if (((int)playerMask | (1 << collision.gameObject.layer)) == (int)playerMask)
		{
			UnitController component = collision.gameObject.GetComponent<UnitController>();
			if (component != null)
			{
				component.WalkInShadow();
			}
		}
	}

	private void OnTriggerExit2D(Collider2D collision)
	{
		if (((int)playerMask | (1 << collision.gameObject.layer)) == (int)playerMask)
		{
			UnitController component = collision.gameObject.GetComponent<UnitController>();
			if (component != null)
			{
				component.WalkOutShadow();
			}
		}
	}
}
