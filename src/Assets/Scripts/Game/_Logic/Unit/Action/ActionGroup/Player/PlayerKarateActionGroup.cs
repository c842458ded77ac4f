/*
 * Abstract dash-attack base built on the hammer combo. FindTarget probes a circle ahead of the
 * unit for enemy colliders, ranks them with Compare (smallest angle from the movement direction,
 * then nearest), and sets the dash end point and MoveDistance. CoMoveTo then pushes the rigidbody
 * toward that point for MoveDistance / MoveSpeed seconds, optionally with a ghost trail and smoke.
 * FindTarget must run before CoMoveTo because MoveDistance sets the dash duration. Subclasses
 * provide AttackRadius and the per-orientation landing offset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LORVIRAUtility;
using Spine.Unity.Modules;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace SeldaVan
{
    public abstract class PlayerKarateActionGroup : PlayerHammerActionGroup, IComparer<Vector3>
    {
        public const float MoveSpeed = 10;
        /// <summary>
        /// Static buffer shared by all instances; overlaps beyond 16 colliders are ignored.
        /// </summary>
        private static Collider2D[] hits = new Collider2D[16];
        private int enemyMask;
        private Collider2D playerCollider;
        protected SkeletonGhost playerGhost;
        protected static ParticleSystem smokePrefab;
        protected abstract float AttackRadius { get; }
        public float MoveDistance { get; private set; }
        /// <summary>
        /// The probe circle is centred one radius ahead, so its far edge lies two radii from the
        /// unit.
        /// </summary>
        public float MaxDistance => AttackRadius * 2;

        /// <summary>
        /// Example: MoveDistance 5 at speed 10 gives a 0.5 s dash.
        /// </summary>
        protected float MoveDuration => MoveDistance / MoveSpeed;

        protected abstract Vector2 GetAttackOffset(UnitOrientation orientation);
        /// <summary>
        /// Activation caches the enemy layer mask, collider and ghost component, and loads the
        /// smoke prefab once for all instances; deactivation turns ghosting off.
        /// </summary>
        protected override void OnActivate(bool active)
        {
            if (active)
            {
                enemyMask = LayerMask.GetMask("EnemyUnit", "EnemyUnitDefence");
                playerCollider = _uc.GetComponent<Collider2D>();
                playerGhost = _uc.GetComponentInChildren<SkeletonGhost>();
                if (!smokePrefab)
                {
                    smokePrefab = Resources.Load<ParticleSystem>("VisualEffect/tong_qi_b");
                }
            }
            else
            {
                playerGhost.ghostingEnabled = false;
            }

            base.OnActivate(active);
        }

        public bool FindTarget(UnitOrientation orientation, out Vector2 point)
        {
            var re = false;
            var dir = (Vector2) _uc.UnitMovementDirection;
            // Default end point is the probe centre, returned when nothing suitable is hit.
            point = (Vector2) _uc.transform.position + dir * AttackRadius;
            var count = Physics2D.OverlapCircleNonAlloc(point, AttackRadius, hits, enemyMask);
            if (count > 0)
            {
                // Keeps only colliders that belong to a UnitController and orders the units with
                // this object's Compare.
                var targets = hits.Take(count)
                    .Select(m => new {Collider = m, Unit = m.GetComponentInParent<UnitController>()})
                    .Where(m => m.Unit)
                    .OrderBy(m => m.Unit.transform.position, this);
                if (targets.Any())
                {
                    re = true;
                    var tp = (Vector2) targets.First().Collider.bounds.center;
                    point = tp + GetAttackOffset(orientation);
                    var target2me = point - (Vector2)_uc.transform.position;
                    // A landing point behind the unit relative to its movement direction is
                    // replaced by the unit's own position.
                    if (Vector2.Dot(dir, target2me) < 0)
                        point = _uc.transform.position;
                }
                MoveDistance = Vector2.Distance((Vector2)_uc.transform.position, point);
                // Dashes shorter than 0.5 units become no movement.
                if (MoveDistance < 0.5f)
                {
                    MoveDistance = 0;
                    point = _uc.transform.position;
                }
                return re;
            }

            // With no overlap at all, the dash covers one radius toward the probe centre and no
            // target is reported.
            MoveDistance = AttackRadius;
            return re;
        }

        /// <summary>
        /// Orders positions by angle from the movement direction, breaking near-ties by squared
        /// distance. Example: targets at 10° and 30° sort 10° first; two at 20° sort the nearer
        /// first.
        /// </summary>
        public int Compare(Vector3 x, Vector3 y)
        {
            var me = _uc.transform.position;
            var ta = x - me;
            var tb = y - me;
            var dir = _uc.UnitMovementDirection;
            var a = Vector2.Angle(ta, dir);
            var b = Vector2.Angle(tb, dir);
            if (Mathf.Approximately(a, b))
                return ta.sqrMagnitude.CompareTo(tb.sqrMagnitude);
            return a.CompareTo(b);
        }

        public IEnumerator CoMoveTo(Vector2 position, bool sfx = false)
        {
            var ghostRate = playerGhost.spawnRate;
            ParticleSystem ps = null;
            if (sfx)
            {
                ps = GameObject.Instantiate(smokePrefab);
                playerGhost.spawnRate = 0.01f;
                playerGhost.ghostingEnabled = true;
            }

            var dur = MoveDuration;
            var startPos = _uc.transform.position;
            var desc = LeanTween.value(0, 1, dur);
            var id = desc.id;
            // Each update moves the rigidbody at MoveSpeed toward the eased point instead of
            // setting the position, so physics still applies; tmp then holds the current position
            // for the smoke.
            desc.setOnUpdate((float val) =>
            {
                var tmp = Vector3.Lerp(startPos, position, val);
                var moveTmp = tmp - _uc.transform.position;
                tmp = _uc.transform.position;
                _uc.RigidBodyMove(MoveSpeed * Time.deltaTime * moveTmp.normalized);
                if (ps && ps.isPlaying)
                {
                    ps.transform.position = tmp;
                }
            });
            desc.setEaseOutSine();
            // Polls the tween id each frame until the tween ends.
            while (LeanTween.isTweening(id))
            {
                yield return null;
            }

            if (ps)
            {
                ps.Stop();
                // The smoke stops emitting and its object is destroyed three seconds later.
                GameObject.Destroy(ps.gameObject, 3);
            }

            // Restores the ghost spawn rate saved at the start.
            playerGhost.ghostingEnabled = false;
            playerGhost.spawnRate = ghostRate;
        }
    }
}
