/*
 * Drives a fire beam that points along -transform.up. Each frame it measures the distance to the
 * nearest Default, Obstacle or Destructible collider in that direction, scales the beam's Y to
 * reach it and places BlockPlane just beyond it. An ease grows the beam when the component is
 * enabled and whenever it turns more than 15 degrees; the behavior tree is enabled when the ease
 * finishes. Units entering the trigger get a FireSlowMovement of -0.5. Update removes it once
 * their 0.3 s deadline passes, and OnDisable removes it from every tracked unit.
 */
using UnityEngine;
using SCB;
using SeldaVan;
using Mivador;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks.Movement;

public class FireDragonDamage : MonoBehaviour
{
    [ItemConfig(Param = "伤害")]
    private float m_damage = 20;

    public GameObject BlockPlane;
    public float MinFireDistance = 1;
    private float _lastDetectionDistance = 1;

    private float _angle = 1000;
    private SCBEase _ease = new SCBEase();
    private Vector3 _scale = new Vector3(1, 0, 1);
    private float _damageMaxDistance;
    private int _collisionLayerMask;

    [SerializeField]
    private DamageConfigEvent OnDamageConfig;

    private Dictionary<UnitController, float> damagedUnits;

    private void Awake()
    {
        ItemConfigAttribute.Configure(this, 5);
        // Reports the configured damage to listeners as an integer, for example 20.5 becomes 20.
        OnDamageConfig.Invoke((int)m_damage);
        _collisionLayerMask = LayerMask.GetMask("Default", "Obstacle", "Destructible");

        BoxCollider2D box2d = GetComponent<BoxCollider2D>();
        // The collider's full height is the reach at a Y scale of 1, so distance divided by this
        // gives the needed scale.
        _damageMaxDistance = box2d.size.y;
        var bt = GetComponent<BehaviorTree>();
        _ease.OnEasing += percent =>
        {
            const float MIN = .3f;
            // Grows from 0.3 to 1 while being capped by the measured reach. At percent 0.5 the
            // value is 0.65, but a distance of 2 on a height of 4 caps it at 0.5.
            _scale.y = Mathf.Min(MIN + percent * (1 - MIN), _lastDetectionDistance / _damageMaxDistance);
            transform.localScale = _scale;
            box2d.enabled = true;
        };
        _ease.OnFinish += () =>
        {
            if (bt != null)
            {
                bt.enabled = true;
            }
        };

        damagedUnits = new Dictionary<UnitController, float>();
    }

    private void OnEnable()
    {
        _angle = 1000;
        _lastDetectionDistance = 1;
        _ease.StartEasing(0.5f, SCBEase.EaseType.linear);
    }

    private void Update()
    {
        const float bias = 15;
        // Restarts a 1 s ease whenever the beam has turned more than 15 degrees since the last
        // recorded angle. DeltaAngle handles wraparound, so 350 to 5 degrees counts as 15.
        if (Mathf.Abs(Mathf.DeltaAngle(_angle, transform.eulerAngles.z)) > bias)
        {
            _angle = transform.eulerAngles.z;
            _ease.StartEasing(1, SCBEase.EaseType.linear);
        }
        var distance = MovementUtility.GetTargetDistance(_collisionLayerMask, transform.position, -transform.up);
        if (Application.isEditor && Mathf.Approximately(distance, 0))
        {
            Debug.LogError("FireDragon (" + name + ") damage distance is zero!", gameObject);
        }
        _lastDetectionDistance = distance;
        // Only the plane position is clamped to MinFireDistance. The beam scale uses the raw
        // distance.
        distance = Mathf.Max(MinFireDistance, distance);
        var pos = BlockPlane.transform.localPosition;
        // The 0.3 offset puts the plane just past the hit point along the beam.
        pos.y = -distance - .3f;
        BlockPlane.transform.localPosition = pos;

        if (_ease.IsFinished)
        {
            // After easing, the beam follows the distance directly, capped at full length.
            _scale.y = Mathf.Min(1, _lastDetectionDistance / _damageMaxDistance);
            transform.localScale = _scale;
        }
        foreach (var key in damagedUnits.Keys)
        {
            // Only units whose slow is still applied are checked. Entries stay in the dictionary
            // until OnDisable clears them.
            if (key.GetUnitProperty("FireSlowMovement", 0) < 0)
            {
                if (damagedUnits[key] < Time.time)
                {
                    key.RemoveUnitProperty("FireSlowMovement");
                }
            }
        }
    }

    private void OnDisable()
    {
        foreach (var key in damagedUnits.Keys)
        {
            key.RemoveUnitProperty("FireSlowMovement");
        }
        damagedUnits.Clear();
        _ease.Cancel();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        var uc = other.GetComponentInParent<UnitController>();
        if (uc)
        {
            // Re-entering refreshes the deadline to 0.3 s from now.
            damagedUnits[uc] = Time.time + .3f;
            uc.SetUnitProperty("FireSlowMovement", -.5f);
        }
    }
}
