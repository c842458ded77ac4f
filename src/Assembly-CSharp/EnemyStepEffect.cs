/*
 * Spawns a short-lived water ripple under an enemy. When its Spine animation fires an event named
 * "sound" while the parent's PlayerGroundState reads Water, a copy of circle is placed at this
 * object and destroyed after 0.8 seconds.
 */
using System;
using UnityEngine;
using Spine;

namespace SeldaVan
{

    public class EnemyStepEffect : MonoBehaviour
    {
        [SerializeField]
        private GameObject circle;
        [SerializeField]
        private Spine.Unity.SkeletonAnimation m_spine;

        private UnitController _uc;

        PlayerGroundState groundState;

        private void Start()
        {
            // The ground state comes from the direct parent and is checked at each event, so a
            // change takes effect from the next step.
            groundState = transform.parent.gameObject.GetComponent<PlayerGroundState>();
            // The serialized m_spine is replaced by the SkeletonAnimation on this object.
            m_spine = GetComponent<Spine.Unity.SkeletonAnimation>();
            _uc = GetComponentInParent<UnitController>();
            // Without a UnitController above it, the component removes itself before subscribing,
            // so it spawns no ripples.
            if(_uc == null)
            {
                Destroy(this);
                return;
            }
            m_spine.AnimationState.Event += OnSpineEvent;
        }

        private void OnSpineEvent(TrackEntry entry, Spine.Event ev)
        {
            

            if (ev.Data.Name.Equals("sound") && groundState.groundState == PlayerGroundState.GroundState.Water)
            {
                var go = Instantiate(circle);
                go.transform.position = transform.position;
                Destroy(go, 0.8f);
            }
        }
    }
}
