/*
 * Hammer weapon that shakes the camera once per combo step, plays a hit sound for that step and
 * shatters frozen targets on the fourth step. _lastAttackIndex stops later hits in the same step
 * from shaking again. The ease started on each shaking hit clears _lastAttackIndex when it
 * finishes, so a repeated index can shake again after that. BreakFrozenUnit and SpawnIceShards run
 * only on the fourth-step path.
 */
using System;
using SCB;
using SeldaVan;
using SCBUtility;
using UnityEngine;

namespace NorviLor
{
    public class WeaponHammer : WeaponBase
    {
        public float ShakeDistance = 0.05f;
        public float ShakeLongDistance = 0.1f;

        [SerializeField]
        private string[] hitSounds;

        private SCBEase _ease = new SCBEase();

        protected override void Awake()
        {
            // Registered before base.Awake so the reset is in place from the start.
            _ease.OnFinish += () => _lastAttackIndex = 0;
            base.Awake();
        }
        
        private int _lastAttackIndex;
        public override void OnHitTarget(UnitController targetUC, GameObject source)
        {
            // Stays -1 when there is no owning unit, which the clamp below turns into the first
            // sound.
            int index = -1;
            if(null!=Mgr&&null!=Mgr.UC&&null!=Mgr.UC.gameObject)
            {
                index = Mathf.RoundToInt(Mgr.UC.GetUnitProperty("PLAYER_ATTACK_INDEX", 0));
                if (index != _lastAttackIndex && index > 0)
                {
                    var camera = Camera.main;
                    if (camera != null)
                    {
                        var toTarget = targetUC.transform.position - source.transform.position;
                        toTarget.z = 0;
                        // Step 3 uses the longer shake.
                        float shakeDist = index == 3 ? ShakeLongDistance : ShakeDistance;
                        ShakeCamera(camera, toTarget, shakeDist, 0.03f);
                    }

                    _ease.StartEasing(0.5f, SCB.SCBEase.EaseType.linear);
                }
                _lastAttackIndex = index;
            }
            
            base.OnHitTarget(targetUC, source);

            // Keeps the index inside the sound array. Index 5 with 4 sounds plays the fourth, and
            // index 4 is reachable only when at least four sounds are set.
            index = Mathf.Clamp(index, 1, hitSounds.Length);
            PostHitEvent(hitSounds[index - 1], source);

            if (index == 4)
            {
                BreakFrozenUnit(targetUC);
            }
        }

        private void BreakFrozenUnit(UnitController targetUC)
        {
            // Acts only when the target carries at least one ICE buff. It then zeroes HP, stops
            // physics on all child bodies and hides the skeleton before spawning debris.
            if (targetUC.TheBuffMgr && targetUC.TheBuffMgr.HasBuffType(BuffMgr.BuffEnum.ICE) > 0)
            {
                targetUC.CurrentHP = 0;
                foreach (var ite in targetUC.GetComponentsInChildren<Rigidbody2D>())
                {
                    ite.simulated = false;
                }
                UnitHit.HideSkeletonRenderer(targetUC);
                GameObject prefabFragment = Resources.Load<GameObject>("Environment/Utility/Stone_Fragment1_FrozenUnit");
                if (prefabFragment)
                {
                    GameObject gameObjectUnitFragment = GameObject.Instantiate(prefabFragment);
                    Vector3 offset=new Vector3(0f, 0.15f,0f);
                    // Aims from the attacker to a point 0.15 below the target. The fragment is
                    // rotated by that full 0..360 angle from the right axis.
                    Vector2 shootvect = targetUC.transform.position - offset - UC.transform.position;
                    float angle= MathUtility.AngleBetween(Vector2.right, shootvect.normalized, MathUtility.AngleSignFlag.Angle360);
                    gameObjectUnitFragment.transform.position =targetUC.transform.position;
                    gameObjectUnitFragment.transform.localEulerAngles = new Vector3(0, 0, angle);
                }
                SpawnIceShards(targetUC);
            }
        }

        private void SpawnIceShards(UnitController targetUC)
        {
            GameObject prefabSpawn = null;
            if(targetUC.TheBuffMgr!=null)
            {
                prefabSpawn = targetUC.TheBuffMgr.prefabIceSpawn;
            }
            if (prefabSpawn == null)
            {
                // The default prefab is loaded once and cached in a static field shared across
                // hammers.
                if (BuffMgr.PrefabDefaultIceSpawn == null) {
                    BuffMgr.PrefabDefaultIceSpawn = Resources.Load("Environment/Utility/ice_sui") as GameObject;
                }
                prefabSpawn = BuffMgr.PrefabDefaultIceSpawn;
            }

            if (prefabSpawn != null)
            {
                var iceShards = GameObject.Instantiate(prefabSpawn);
                iceShards.transform.position = targetUC.transform.position;
            }
        }
    }
}
