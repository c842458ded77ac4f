/*
 * Controls a straight bullet's hits. Start picks the target layers from the bullet's spawn layer,
 * then moves the bullet to Default and ignores obstacles just ahead of it. Each physics step casts
 * ahead for a player's offence collider. A unit with the PlayerBounceBullet property reflects the
 * bullet back toward enemies, and a unit whose current weapon matches FatalWeaponCategory removes
 * it. Trigger contact with a target layer applies damage and buffs, while solid obstacles simply
 * end the bullet. Both paths play hit effects and destroy the bullet one frame later.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mivador;
using SCB;
using SeldaVan;
using NorviLor;
using UnityEngine;
using UnityEngine.Events;

public class BulletObstacleDetection : MonoBehaviour {

    public Sprite BounceTex;
    public GameObject BounceHitEffect;
    public GameObject BounceDamageEffect;
    public GameObject HitEffect;

    private int _targetLayerMask = -1;
    
    [SerializeField] private UnityEvent OnHit;

    private bool _bDestroy;
    private Collider2D collider;
    private RaycastHit2D[] others;
    private ContactFilter2D playerOffenceFilter;

    private bool _bounceFlag;
    private static GameObject _prefabEffect;
	private static GameObject _prefabHitEffect;
	private string hitSound = string.Empty;
    private IEnumerable<IBuffApplier> buffAppliers;

	public static string FatalWeaponCategory { get; set; }
	
	SCBEase<Vector3> _ease = new SCBEase<Vector3>();

	void Start () {

		// A short camera shake. Each easing step offsets the camera by up to 0.05 units in x and y
		// from its start position, and finishing restores that position.
		_ease.OnFinish += () => {
			Camera.main.transform.localPosition = _ease.StartValue;
		};
		_ease.OnEasing += (value) => {
			if (Camera.main)
			{
				Vector3 vec = (Vector3) Random.insideUnitSphere * 0.05f;
				vec.z = 0;
				Camera.main.transform.localPosition = _ease.StartValue + vec;
			}
		};
		others = new RaycastHit2D[1];
        collider = GetComponent<Collider2D>();
        playerOffenceFilter = new ContactFilter2D();
        buffAppliers = GetComponents<IBuffApplier>();
        if (buffAppliers.Any()) {
            // All buff appliers on one bullet share the same id, built from the bullet's instance
            // id.
            string id = $"Bullet-{GetInstanceID()}";
            foreach (IBuffApplier applier in buffAppliers) {
                applier.SetId(id);
            }
        }

        playerOffenceFilter.SetLayerMask(LayerMask.GetMask("PlayerUnitOffence"));
        playerOffenceFilter.useTriggers = true;

        var layerName = LayerMask.LayerToName(this.gameObject.layer);
        // Must run before the layer is reset to Default. A layer name containing neither word
        // keeps the mask at -1, which matches every layer.
        if (layerName.Contains("Enemy")) {
            _targetLayerMask = LayerMask.GetMask("PlayerUnitDefence");
        }
        else if (layerName.Contains("Player")) {
            _targetLayerMask = LayerMask.GetMask("EnemyUnit", "EnemyUnitDefence");
        }
        gameObject.layer = LayerMask.NameToLayer("Default");
        // Ignores Default-layer colliders within 0.3 units ahead, so the bullet is not ended by
        // something it spawned inside or beside.
        IgnoreObstacles(transform.right, 0.3f);
	}
	
    private void FixedUpdate() {
        if (_bounceFlag) return;
        // Only the first hit is kept, because the buffer holds one result.
        int hits = collider.Cast(transform.right, playerOffenceFilter, others, 0.1f);
        if (hits <= 0)
            return;
        UnitController defenceController = others[0].collider.GetComponentInParent<UnitController>();
        if (defenceController == null)
            return;
        if (!_bounceFlag) {
            CheckBounce(defenceController);
        }
        if (string.IsNullOrEmpty(FatalWeaponCategory)) return;
        var weapon = defenceController.Weapons.CurWeapon();
        if (weapon != null && weapon.CategoryName.Equals(FatalWeaponCategory)) {
            Destroy(this.gameObject);
        }
    }
    
    private void CheckBounce(UnitController unit) {
        // Requires a PlayerBounceBullet value of at least 0.1, and bow users never reflect.
        if (unit.GetUnitProperty("PlayerBounceBullet", 0f) < 0.1f) return;
        IWeapon weapon = unit.Weapons.CurWeapon();
        if (weapon != null && weapon.CategoryName.Equals("Bow"))
            return;
        this.GetComponent<UnitController>().DefaultDamage = 80;
        this.gameObject.layer = LayerMask.NameToLayer("PlayerUnitOffence");
        // Set before the component check, so a bullet without that component still stops casting
        // for bounces but keeps its old target mask.
        this._bounceFlag = true;
        var bmac = this.GetComponent<MivadorBulletActionComponent>();
        if (bmac == null) return;
        var explode = GetComponent<IExplode>();
        if (explode != null) {
            explode.ResetIgnoreCollisions();
        }
        var dir = bmac.transform.eulerAngles;
        // Turning the stored direction by 180 degrees and doubling BulletSpeed sends the bullet
        // back; for example, z 30 becomes 210.
        dir.z += 180;
        bmac.Direction = dir;
        bmac.BulletSpeed *= 2;
        // Loaded once into a static field and shared by all bullets.
        if (!_prefabEffect) _prefabEffect = Resources.Load<GameObject>("VisualEffect/BulletBounceEffect");

        _ease.StartValue = Camera.main.transform.localPosition;
        _ease.StartEasing(0.05f);
        var effect = Instantiate(_prefabEffect);
        effect.transform.position = this.transform.position;
        effect.transform.eulerAngles = this.transform.eulerAngles;

        var ball = unit.GetComponentInChildren<PlayerBounceBulletEffect>(true);
        if (ball != null) {
            ball.gameObject.SetActive(true);
        }
        if (BounceTex != null) {
            var sp = GetComponent<SpriteRenderer>();
            if (sp != null) {
                sp.sprite = BounceTex;
            }
        }
        hitSound = "Play_Character_reflect_Attack";
        _targetLayerMask = LayerMask.GetMask("EnemyUnit", "EnemyUnitDefence");
    }

	private void OnTriggerEnter2D(Collider2D other) {
	    if (_bDestroy || (other.gameObject == null))
	        return;

        // Solid colliders end the bullet unless they are tagged Player or sit on the Pushable or
        // EnemyUnit layer.
        if (!other.isTrigger && !other.CompareTag("Player") && other.gameObject.layer != LayerMask.NameToLayer("Pushable") &&
            other.gameObject.layer != LayerMask.NameToLayer("EnemyUnit"))
            _bDestroy = true;

        // Shift binds tighter than &, so this tests the layer's bit in the mask; for example,
        // layer 8 is checked against 1 << 8.
        if ((1 << other.gameObject.layer & _targetLayerMask) != 0) {
            DealDamage(other);
	        //WWise
	        if (!string.IsNullOrEmpty(hitSound))
	        {
		        AkSoundEngine.PostEvent(hitSound,other.gameObject) ;
	        }
	        _bDestroy = true;
        }

        if (_bDestroy) {
            OnHit.Invoke();
            StartCoroutine(CoDestroy());
        }
    }

    private void DealDamage(Collider2D other) {
        UnitController uc = other.gameObject.GetComponentInParent<UnitController>();
        if (!uc)
            return;

	    if (_bounceFlag && !uc.gameObject.CompareTag("Player"))
        {
            Vector3 direction = Vector3.zero;
            // Knockback points along the bullet's z angle plus 180 degrees, so z 0 gives (-1, 0).
            float angleF = this.transform.eulerAngles.z + 180;
            direction.x = Mathf.Cos(angleF * Mathf.Deg2Rad);
            direction.y = Mathf.Sin(angleF * Mathf.Deg2Rad);
            KnockBackUnit.KnockBack2(gameObject, uc, direction, 0.5f, 0.1f);
        }

        // A unit with PlayerBounceBullet that is in an attack action takes no damage, and the
        // collision with it is not ignored.
        if (uc.GetUnitProperty("PlayerBounceBullet", 0f) > 0f && uc.ActionMgr != null && uc.ActionMgr.ActiveActionCategory != null &&
            uc.ActionMgr.ActiveActionCategory.CurAction.StartsWith("attack",
                System.StringComparison.InvariantCulture))
        {
            return;
        }
	    UnitHit unitHit = other.gameObject.GetComponent<UnitHit>();
        // A collider with PlayerRubbing but no UnitHit falls back to the UnitHit in the unit's
        // children.
        if (unitHit == null && other.gameObject.GetComponent<PlayerRubbing>())
            unitHit = uc.GetComponentInChildren<UnitHit>();
        // Damage and buffs apply only when the UnitHit sits on the collider's layer and its
        // Rigidbody2D, if it has one, is simulated.
        if (unitHit && unitHit.gameObject.layer == other.gameObject.layer)
        {
            var rb = unitHit.GetComponent<Rigidbody2D>();
            if (rb == null || rb.simulated)
            {
                unitHit.UnderAttack(this.gameObject);
                foreach (var applier in buffAppliers)
                {
                    applier.Apply(other);
                }
            }
        }
        // Stops further contacts between this bullet and that collider.
        Physics2D.IgnoreCollision(collider, other);
    }

    IEnumerator CoDestroy()
	{
		if (_prefabHitEffect == null) _prefabHitEffect = Resources.Load<GameObject>("VisualEffect/BulletHitEffect");

	    // The bullet's own HitEffect takes priority over the shared default loaded from Resources.
	    GameObject go = GameObject.Instantiate(HitEffect? HitEffect:_prefabHitEffect);
		go.transform.position = this.transform.position;
		GameObject.Destroy (go, 3);

        if (_bounceFlag) {
            CreateBounceFx(BounceHitEffect);
            CreateBounceFx(BounceDamageEffect);
        }

	    yield return null;
        GameObject.Destroy(this.gameObject);

    }

    private void CreateBounceFx(GameObject prefab) {
        if (!prefab) return;
        var fxGo = Instantiate(prefab);
        fxGo.transform.position = this.transform.position;
        var dir = this.transform.eulerAngles;
        dir.z += 180;
        fxGo.transform.eulerAngles = dir;
        Destroy(fxGo, 3);
    }

    public void IgnoreObstacles(Vector2 dir, float distance) {
        // Finds at most 32 colliders, and each one is ignored by this bullet's collider from then
        // on.
        var defenceObstacles = new RaycastHit2D[32];
        var defenceFilter = new ContactFilter2D();
        defenceFilter.SetLayerMask(LayerMask.GetMask("Default"));
        var hits = collider.Cast(dir, defenceFilter, defenceObstacles, distance);
        for (int i = 0; i < hits; ++i) {
            Physics2D.IgnoreCollision(collider, defenceObstacles[i].collider);
        }
    }
}
