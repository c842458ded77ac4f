/*
 * Plays footstep feedback when the Spine animation fires the event named by m_event. On ground, it
 * posts the Wwise Sound and emits particles from one of four pre-made systems, chosen by
 * GroundTag. In water, it spawns a ripple copy of circle that lives 0.8 seconds.
 */
using System;
using UnityEngine;
using Spine;

[RequireComponent(typeof(Spine.Unity.SkeletonAnimation))]
public class PlayerStepEffect : MonoBehaviour
{
    [SerializeField]
    private GameObject circle;
    [SerializeField]
    private string m_event = "dust";
    [SerializeField]
    private ParticleSystem m_dust;
    [SerializeField]
    private ParticleSystem m_oil;
    [SerializeField]
    private ParticleSystem m_sand;
    [SerializeField]
    private ParticleSystem m_egg;

    private Spine.Unity.SkeletonAnimation m_spine;
    [SerializeField]
    private AK.Wwise.Event Sound;
    private SeldaVan.UnitController _uc;
    private ParticleSystem _dust;
    private ParticleSystem _oil;
    private ParticleSystem _sand;
    private ParticleSystem _egg;

    public string GroundTag { get; set; }

    [SerializeField]
    private Vector2 m_offset;

    /// <summary>
    /// A null tag, or any tag other than "Oil", "Egg" or "Sand", falls back to the dust system.
    /// </summary>
    private ParticleSystem Sfx
    {
        get
        {
            switch (GroundTag)
            {
                case "Oil":
                    return _oil;

                case "Egg":
                    return _egg;

                case "Sand":
                    return _sand;

                default:
                    return _dust;
            }
        }
    }

    PlayerGroundState playerGroundState;

    private void Start()
    {
        // The ground state comes from the direct parent and is read at every event.
        playerGroundState = transform.parent.gameObject.GetComponent<PlayerGroundState>();
        m_spine = GetComponent<Spine.Unity.SkeletonAnimation>();
        _uc = GetComponentInParent<SeldaVan.UnitController>();
        // The four systems are made once and reused; each step only emits from them.
        _dust = CreateFootstep(m_dust);
        _oil = CreateFootstep(m_oil);
        _sand = CreateFootstep(m_sand);
        _egg = CreateFootstep(m_egg);
        if (_uc == null)
        {
            Destroy(this);
            return;
        }
        m_spine.AnimationState.Event += OnSpineEvent;
    }

    private void OnSpineEvent(TrackEntry entry, Spine.Event ev)
    {
        if (!ev.Data.Name.Equals(m_event))
            return;

        if (playerGroundState.groundState == PlayerGroundState.GroundState.Ground)
        {
            // Oil steps are silent and emit 5 particles; every other tag posts the sound and emits
            // 1.
            if (GroundTag != "Oil")
                Sound.Post(gameObject);
            Sfx.Emit(GroundTag == "Oil" ? 5 : 1);
        }
        else if (playerGroundState.groundState == PlayerGroundState.GroundState.Water)
        {
            var go = Instantiate(circle);
            go.transform.position = transform.position;
            Destroy(go, 0.8f);
        }
    }

    private ParticleSystem CreateFootstep(ParticleSystem prefab)
    {
        // The systems are parented to this object's parent, so they are its siblings. The position
        // argument is replaced right after by the parent's local origin.
        var psystem = Instantiate(prefab, m_offset, Quaternion.identity, transform.parent);
        psystem.transform.localPosition = Vector3.zero;
        return psystem;
    }
}
