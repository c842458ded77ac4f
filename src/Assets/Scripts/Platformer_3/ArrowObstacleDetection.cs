/*
 * Destroys this projectile when its trigger meets a solid obstacle or hits a unit on the
 * PlayerUnitDefence layer. Pairs whose collision is ignored in Physics2D are skipped. On a unit
 * hit it reports the attack to UnitHit and invokes ObstacleDetected if that event has inspector
 * listeners; otherwise it destroys itself. It may also briefly freeze play unless the unit is
 * rolling.
 */
using SeldaVan;
using UnityEngine;
using UnityEngine.Events;

public class ArrowObstacleDetection : MonoBehaviour
{
	private bool _bDestroy;

	private Collider2D collider;

	private Collider2D[] others;

	[SerializeField] 
	private float freezePlayerDuration;

	[SerializeField]
	private UnityEvent ObstacleDetected;

	private int _targetLayerID = -1;

    private void Start()
    {
        _targetLayerID = LayerMask.NameToLayer("PlayerUnitDefence");
        collider = GetComponent<Collider2D>();
    }

    private void OnTriggerEnter2D(Collider2D other)
	{
		// Once marked for destruction, later triggers are ignored, because Destroy only takes
		// effect at the end of the frame.
		if (_bDestroy)
		{
			return;
		}
		if (other.gameObject == null)
		{
			return;
		}
		if (collider != null && other != null && Physics2D.GetIgnoreCollision(collider, other))
		{
			return;
		}
		// Only non-trigger colliders that are not tagged Player and not on the Pushable or
		// EnemyUnit layers count as obstacles.
		if (!other.isTrigger && 
			other.tag != "Player" && 
			other.gameObject.layer != LayerMask.NameToLayer("Pushable") &&
			other.gameObject.layer != LayerMask.NameToLayer("EnemyUnit")
			)
		{
			_bDestroy = true;
		}
		// If the an unit get hit.
		if (other.gameObject.layer == _targetLayerID)
		{
			UnitHit uh = other.gameObject.GetComponentInChildren<UnitHit>();
			// Test unit hit.
			if (uh != null)
			{
				// Only persistent, inspector-wired listeners are counted here; with none, the
				// arrow destroys itself after the hit.
				if (ObstacleDetected.GetPersistentEventCount() > 0)
				{
					ObstacleDetected.Invoke();
				}
				else
				{
					_bDestroy = true;
				}
				
				uh.UnderAttack(gameObject);
				var enterUC = other.gameObject.GetComponentInParent<UnitController>();
				if (enterUC && !enterUC.ActionMgr.ActiveActionCategory.CurAction.Equals("roll") && freezePlayerDuration > 0f)
				{
					PlayerFrameFreeze.shared.FreezeGame(freezePlayerDuration, false, true);
				}
			}
		}

		if (_bDestroy)
		{
			Destroy(gameObject);
		}
	}
}
