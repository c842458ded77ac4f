/*
 * Barrel unit with two outcomes when hit. A fire source explodes it and spills oil. Any other
 * fatal hit breaks it once: it turns toward the hitter, enables its behaviour tree with a weapon
 * type from the last damage source, and revives with hpAfterBroken after half a second. Until it
 * breaks, a unit it touches is stunned for 5 seconds if on an enemy layer, and the contact counts
 * as an attack on the barrel; other barrels are skipped.
 */
using UnityEngine;
using SeldaVan;
using System.Collections;
using BehaviorDesigner.Runtime;
 
public class OilBarrelHit : BarrelHit
{
	[SerializeField] GameObject explosion;
	[SerializeField] GameObject oilPrefab;
	[SerializeField] int hpAfterBroken = 20;
	bool broken;
	public override void OnTriggerEnter2DGameObject( GameObject otherGo )
	{
		if( !broken && HitUnit( otherGo ) )
		{
			if( otherGo.GetComponentInParent<OilBarrelHit>() )
			{
				return;
			}
			var rangeMask = LayerMask.GetMask( "EnemyUnit", "EnemyUnitDefence" );
			// Example: an object on layer 9 gives 1 << 9 = 512, which matches only if layer 9 is
			// one of the two layers in the mask.
			var layerMask = 1 << otherGo.gameObject.layer;
			if( ( layerMask & rangeMask ) != 0 ) // stun only on enemy or enemy defence layers
			{
				ApplyBuff( otherGo, BuffMgr.BuffEnum.STUN, 5f );
			}
 
			UnderAttack( otherGo );
			return;
		}
		base.OnTriggerEnter2DGameObject( otherGo );
	}
	public override void UnderAttack( GameObject otherGo )
	{
		if( !_uc.Alive )
		{
			return;
		}
		
		// Hits from Ignitable objects are ignored entirely.
		if( otherGo.GetComponent<Ignitable>() != null )
		{
			return;
		}
 
		base.UnderAttack( otherGo );
		
		if( otherGo.GetComponentInChildren<IFireRaiser>() != null )
		{
			if( explosion )
			{
				explosion.SetActive( true );
			}
			SplashOil();
			DisablePush();
		}
		else if( !_uc.Alive ) //沒爆，但是活不了
		{
			if( !broken )
			{
				BreakBarrel( otherGo );
				SplashOil();
			}
			// Once broken, later fatal hits skip the break and the oil splash.
			broken = true;
		}
	}
	void BreakBarrel( GameObject other )
	{
		var dir = other.transform.position - this.transform.position;
		dir.Normalize();
		_uc.Orientation = SCBUtility.UnitUtility.Direction2UnitOrientation( dir );
		var bt = GetComponentInParent<BehaviorTree>(); // ps. 有時候找出來的通常是unit自己的bt而不是mgr上的bt
 
		if( _lastDamageSource != null )
		{
			UpdateLastDamageSource( bt );
		}
 
		// Suppose the last source was a Hammer: the call above sets type 2 and enables the tree,
		// so 0 is not applied here.
		if( !bt.enabled ) // bt是關閉的
		{
			bt.GetVariable( "WeaponType" ).SetValue( 0 ); // WeaponType 0 是單手劍，因為油桶佈候不適合用錘子
			bt.enabled = true;
		}
		StartCoroutine( CoResurrect( 0.5f ) ); // 死後復活
		DisablePush();
	}
	void SplashOil()
	{
		if( !oilPrefab ) { return; }
		var g = Instantiate( oilPrefab, transform.parent ) as GameObject;
		g.transform.localPosition = Vector3.zero;
	}
	IEnumerator CoResurrect( float seconds )
	{
		yield return new WaitForSeconds( seconds );
		_uc.CurrentHP = hpAfterBroken;
		var col_2d = GetComponent<Collider2D>();
		if( col_2d ) { col_2d.enabled = true; }
	}
	/// <summary>
	/// Maps the category name to WeaponType 0, 1 or 2 and enables the tree; any other name changes
	/// nothing.
	/// </summary>
	void UpdateLastDamageSource( BehaviorTree bt )
	{
		if( _lastDamageSource.CategoryName == "SingleHandSword" )
		{
			bt.GetVariable( "WeaponType" ).SetValue( 0 );
			bt.enabled = true;
		}
		if( _lastDamageSource.CategoryName == "TwoHandSword" )
		{
			bt.GetVariable( "WeaponType" ).SetValue( 1 );
			bt.enabled = true;
		}
		if( _lastDamageSource.CategoryName == "Hammer" )
		{
			bt.GetVariable( "WeaponType" ).SetValue( 2 );
			bt.enabled = true;
		}
	}
	/// <summary>
	/// Empty override, so no death effect plays for this barrel.
	/// </summary>
	protected override void OnDeadSpecialEffect( UnitController damageUC ) { }
}
