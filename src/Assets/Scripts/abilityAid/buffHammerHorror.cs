/*
 * Buff component that spawns an optional particle effect under itself when it wakes, then on Start
 * acts on nearby water by BuffType: FIRE melts frozen water and ICE freezes normal water. Other
 * buff types do nothing to water. Both water passes fill one static 128-slot collider buffer
 * through OverlapCollider, so a single call sees at most 128 hits. MeltIce is static, so other
 * components can run the melt with any game object as the source.
 */
using System.Linq;
using Mivador;
using SeldaVan;
using NorviLor;
using UnityEngine;
using Spine;

public class Utility_BuffHammerHorror : Utility_BuffBase {

	[SerializeField] ParticleSystem explosion;

	static Collider2D[] waterColliders = new Collider2D[128];

	// Use this for initialization
	void Awake () {
		if (explosion)
		{
			// The effect copy is parented here, centred on this object, and destroyed after 5
			// seconds.
			var e = Instantiate(explosion);
			e.transform.SetParent(transform);
			e.transform.localPosition = Vector3.zero;
			Destroy(e.gameObject, 5f);
		}
	}

	void Start() {
		switch (BuffType) {
			case SeldaVan.BuffMgr.BuffEnum.FIRE:
                MeltIce(gameObject);
				break;
			case SeldaVan.BuffMgr.BuffEnum.ICE:
				FreezeWater();
				break;
		}
	}

	void FreezeWater(){
		var collider = GetComponentInChildren<Collider2D>();
		if (collider) {
			var pos = collider.transform.position;

			// Turns the layer index into a bit mask, so the filter matches only that one layer.
			int waterLayer = 1 << ProgrammableObstacleWater.NormalLayer;
			// Only a circle collider gives a real radius; any other collider shape uses 1.
			float radius = collider is CircleCollider2D ? (collider as CircleCollider2D).radius : 1f;			

            var contactFilter = new ContactFilter2D {
				layerMask = waterLayer,
				useTriggers = false,
			};
			int counts = collider.OverlapCollider(contactFilter, waterColliders);
			// Keeps hits whose bounds centre lies within the radius and orders them nearest first;
			// with radius 0.5, a centre must have squared distance 0.25 or less.
			var detectionList = waterColliders
				.Take(counts)
				.Select(m => new {c = m, d = Vector2.SqrMagnitude(m.bounds.center - pos)})
				.Where(m => m.d <= radius * radius)
				.OrderBy(m => m.d)
				.Select(m => m.c);
			foreach (var other in detectionList) {
				if (!other.isTrigger && other.gameObject.CompareTag("Water")) {
					var waterObstacle = other.GetComponentInParent<ProgrammableObstacleWater>();
					if (waterObstacle) {
						waterObstacle.Freeze();
					}
				}
			}
		}
	}

	public static void MeltIce(GameObject bomb) {
		var collider = bomb.GetComponentInChildren<Collider2D>();
		if (collider) {
			var pos = collider.transform.position;

			int waterLayer = 1 << ProgrammableObstacleWater.FrozenLayer;
			var contactFilter = new ContactFilter2D {
				layerMask = waterLayer,
				useTriggers = false,
			};
			int counts = collider.OverlapCollider(contactFilter, waterColliders);
			var detectionList =  waterColliders.Take(counts)
				.Where(m => !m.isTrigger && m.CompareTag("Water"));
			foreach (var other in detectionList) {
				var waterObstacle = other.GetComponentInParent<ProgrammableObstacleWater>();
				if (waterObstacle) {
					waterObstacle.Melt();
				}
			}
			// IceMelt is sent only when at least one water collider passed the filter, and that
			// filtered sequence is its first argument.
			if (detectionList.Any()) {
				MessageCenter.shared.SendMessage("IceMelt", detectionList, null);
			}
		}
	}
}
