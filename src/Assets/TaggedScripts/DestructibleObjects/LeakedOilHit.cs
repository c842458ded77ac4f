/*
 * Oil object that can burn and be put out. Touching a fire raiser or an explosion ignites it, and
 * touching a freezing component while burning extinguishes it. Ignition plays a burning effect and
 * activates IgniteGameObject; extinguishing stops the effect, emits smoke after 0.3 seconds and
 * deactivates that object. With a positive duration, ignition also starts a fade that ends by
 * destroying the object.
 */
using UnityEngine;
using SeldaVan;
using Spine.Unity;
using System.Collections;
 
public class LeakedOilHit : UnitHit, Ignitable
{
 
	[SerializeField] ParticleSystem  burningPrefab;
	[SerializeField] ParticleSystem  smokePrefab;
	[SerializeField] float enemyDamageInterval = 0.5f;
	[SerializeField] float duration; //漏油的燃燒時間
	public OilSpeedReduction Reduction;
	public GameObject  IgniteGameObject;
 
	ParticleSystem burningEffect;
	ParticleSystem smokeEffect;
	bool _ignite;
 
	public bool IsIgnited
	{
		get
		{
			return _ignite;
		}
	}
 
	protected override void Awake()
	{
		if( IgniteGameObject )
		{
			var selfCollider2D = GetComponent<Collider2D>();
			// Colliders on this object and its children, inactive ones included, are set to ignore
			// this object's own collider.
			foreach( var col2d in GetComponentsInChildren<Collider2D>( true ) )
			{
				Physics2D.IgnoreCollision( col2d, selfCollider2D );
			}
		}
	}
	
 
	IEnumerator Start()
	{
		var spine = GetComponent<SkeletonAnimation>();
		if( !spine ) { yield break; }
		// A one-shot burst plays on track 0 at 0.65 speed; one frame later, a looping animation
		// picked at random from two plays on track 1.
		spine.AnimationState.SetAnimation( 0, "oil_explosion", false).TimeScale = 0.65f;
		yield return null;
		var anim = string.Format( "oil_0{0}", Random.value < 0.5f ? 1 : 2 );
		spine.AnimationState.SetAnimation( 1, anim, true );
	}
	
 
	protected void OnTriggerEnter2D( Collider2D other )
	{
		if( _ignite )
		{
			var extinguisher = other.GetComponent<IFreezing>();
			if( extinguisher != null )
			{
				Extinguish();
			}
		}
		else
		{
			var igniter = other.GetComponent<IFireRaiser>();
			var boom = other.GetComponent<IExplode>();
			if( igniter != null || boom != null )
			{
				Ignite();
			}
		}
	}


	public void Ignite( int a = 0 )
	{
			
		if( burningEffect )
		{
			burningEffect.Play();
		}
		else if( burningPrefab )
		{
			burningEffect = Instantiate( burningPrefab, transform ) as ParticleSystem;
			burningEffect.transform.localPosition = Vector3.zero;
		}
	
		if( duration > 0 ) //燃燒時間有設定
		{
			var body = GetComponent<Rigidbody2D>();
			var renderer = GetComponent<Renderer>();
			var color = Color.white;
			var mpb = new MaterialPropertyBlock();
			// Counts from duration down to 0.01 over duration seconds, so val is about the time
			// left. During the last second it stops the body, puts out the fire and uses val as
			// the alpha of _Black; e.g. with duration 5, this starts about 4 seconds in.
			var tw = LeanTween.value( duration, 0.01f, duration ); // 要用value才能從原本大值變小值
			tw.setOnUpdate( (val) => 
			{
				if( val < 1 )
				{
					if( body && body.simulated ) { body.simulated = false; }
					if( _ignite ) { Extinguish(); }
 
					color.a = val;
					mpb.SetColor( "_Black", color );
					renderer.SetPropertyBlock( mpb );
				}
			});
			tw.setOnComplete( () =>
			{
				// Two seconds after the fade ends, the Destroy method below removes the whole
				// GameObject.
				Invoke( "Destroy", 2 ); 
 
			});
		}
		_ignite = true;
		IgniteGameObject.SetActive( true );
	}

 
	void Destroy()
	{
		if( this ) { Destroy( this.gameObject ); }
	}


	void EmitSmoke()
	{
		if( smokeEffect )
		{
			smokeEffect.Play();
		}
		else if( smokePrefab )
		{
			smokeEffect = Instantiate( smokePrefab, transform ) as ParticleSystem;
			smokeEffect.transform.localPosition = Vector3.zero;
		}
	}
 
	public void Extinguish()
	{
		if( burningEffect )
		{
			burningEffect.Stop();
		}
		Invoke( "EmitSmoke", 0.3f );
		_ignite = false;
		IgniteGameObject.SetActive( false );
	}
 
}
