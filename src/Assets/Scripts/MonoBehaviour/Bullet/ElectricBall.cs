/*
 * Configures a thrown electric ball. Awake loads item settings by database id and reports the
 * duration through an event. Start links the child unit to the thrower and aims the child
 * BallPhysicalMovement along the throw direction.
 */
using SeldaVan;
using NorviLor;
using UnityEngine;

public class ElectricBall : MonoBehaviour, IThrowItem {

    [SerializeField] private string m_name;
    [SerializeField] private int m_id;
    [SerializeField]
    private SCB.DurationConfigEvent OnDurationConfig;
    [SerializeField]
    private float radius = 1;
    
    [ItemConfig(Param = "持续时间")]
    [SerializeField]
    private float duration = 3;
    

    public UnitController Thrower { get; set; }

    public Vector3 ThrowItemDirection { get; set; }

    public IItem TheItem { get; set; }

    void Awake() {
        // An id of 0 is logged as an error and configuration is skipped, so the serialized
        // duration is kept.
        if (m_id == 0) {
            Debug.LogError("Missing DB id: " + m_name + " for GameObject "+ this.name);
        } else {
            ItemConfigAttribute.Configure(this, m_id);
        }
        OnDurationConfig.Invoke(duration);
    }
    

    private void Start()
    {
        if (BombExtraProperties.radiusModifier > 1f) {
            BombExtraProperties.ReleaseBomb();
        }

        var uc = GetComponentInChildren<UnitController>();
        if (uc != null) {
            uc.ReferenceUnitController = Thrower;
        }

        var movement = GetComponentInChildren<BallPhysicalMovement>();
        if (movement != null) {
            // The z component is dropped before normalizing, so only the 2D direction counts.
            movement.Direction = ((Vector2)ThrowItemDirection).normalized;
        }
    }

    public void StopAllParticles() {
        var particles = GetComponentsInChildren<ParticleSystem>();
        foreach (var p in particles) {
            p.Stop();
        }
    }
}
