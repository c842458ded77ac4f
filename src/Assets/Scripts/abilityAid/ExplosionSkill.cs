using UnityEngine;
using SeldaVan;

/// <summary>
/// Utiltiy knockback.
/// Apply knockback to enemys
/// </summary>
public class Utility_Knockback : MonoBehaviour {

	/// <summary>
	/// The distance of knockback.
	/// </summary>
	public float Distance = 0.5f;

	/// <summary>
	/// The duration of knockback
	/// </summary>
	public float Duration = 0.1f;

	/// <summary>
	/// Only colliders carrying a UnitHit component are knocked back. Others return before the unit
	/// lookup.
	/// </summary>
	void OnTriggerEnter2D(Collider2D other)
	{
		if (other.GetComponent<UnitHit>() == null) {
			return;
		}
		var uc = other.gameObject.GetComponentInParent<UnitController> ();

		// Skips the unit that owns this object, so a unit never knocks itself back.
		if (uc != null && uc != GetComponentInParent<UnitController> ()) {

			KnockBackUnit.KnockBack (gameObject, uc, Distance, Duration); 
		}

	}
}
