using UnityEngine;
using SeldaVan;
using Mivador;

/// <summary>
/// Class that make a game object cause damage to enemy
/// </summary>
public class AOEDamage : MonoBehaviour {

	/// <summary>
	/// Damage  to target.
	/// </summary>
	public int Damage;

	/// <summary>
	/// Determines the victim object display take hit ainamtion
	/// </summary>
	public bool VictimDisplayHitAnimation = true;

	UnitController uc;

	void Awake () {

		// Forced onto the Default layer on wake, whatever layer the prefab was given.
		gameObject.layer = LayerMask.NameToLayer ("Default");
		uc = GetComponentInParent<UnitController> ();
		if (uc != null) {
			// Copies Damage into the owner's DefaultDamage once in Awake, so later changes to
			// Damage are not copied.
			uc.DefaultDamage = Damage;
		}
	} 

	//碰撞开始处理
	void OnTriggerEnter2D(Collider2D other)
	{
		var hiter = other.GetComponent<UnitHit> ();
		if (!hiter) {
			return;
		}
		var victimUC = other.GetComponentInParent<UnitController> ();
		if (!victimUC) {
			return;
		}

		// HP is read before any message is sent, so the damage message carries the value from
		// before this hit.
		int preHp = victimUC.CurrentHP;

		if (uc) {
			// Sent only when there is an owning unit. An ownerless area still plays the hit
			// animation but sends no messages.
			MessageCenter.shared.SendMessage ("UnitAWillBeatUnitB", uc, victimUC);
		}

		//先显示动画
		if (hiter && Damage > 0) {
			// Zero or negative Damage plays no hit animation.
			hiter.UnderAttack (gameObject);
		}
	    
		if (uc) {
			var param = new UnitDamageParam(){
				Source = uc,
				Damage = Damage, 
				HpBeforeDamage = preHp
			};
			MessageCenter.shared.SendMessage ("UnitABeatUnitB", param, victimUC);
		}
	}
}
