/*
 * Behavior Designer condition that decides whether the player may start a charge and, if the way
 * is clear, arms it. Early checks fail the task when rolls are globally disabled, the post-hit
 * invincibility window is open, physics is paused, no roll charge is left, the Spine animation is
 * frozen, the PlayerCharge ability is missing or a charge is already armed. It then casts a ray
 * along the movement direction, shortening the landing distance at the first solid obstacle, and
 * tests the landing spot with an overlap circle. Arming disables the unit's CircleCollider2D and
 * sets the BDPlayerCanCharge_PlayerCharging property.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Rewired;
using SCBInput;
using NorviLor;

namespace SeldaVan
{
    [TaskCategory("SCB/Player")]
    [TaskDescription("determine whether player can do charge action")]
    public class BDPlayerCanCharge : Conditional
    {
        public float ChargeDistance = 2.1f;
        public SharedFloat HitTime;

        private PlayerHit playerHit;

        /// <summary>
        /// Static event raised on every Success return, whether or not the charge was armed.
        /// </summary>
        public static event System.Action OnPlayerCharged;

        public override void OnAwake()
        {
            playerHit = gameObject.GetComponentInChildren<PlayerHit>();
        }

        public override TaskStatus OnUpdate()
        {
            if (PlayerRollController.Disabled)
            {
                return TaskStatus.Failure;
            }
            // Example: HitTime 5.0 and InvincibleDuration 1.2 refuse charges until Time.time
            // reaches 6.2.
            if (playerHit && Time.time - HitTime.Value < playerHit.InvincibleDuration)
            {
                return TaskStatus.Failure;
            }
            Rigidbody2D rb = GetComponent<Rigidbody2D>();
            if (rb && !rb.simulated)
            {
                return TaskStatus.Failure;
            }

            var prc = GetComponent<PlayerRollController>();
            if (prc == null || prc.CurRollCount < 1)
            {
                return TaskStatus.Failure;
            }

            var unit = GetComponent<UnitController>();
            if (unit != null && unit.ActionMgr != null && unit.ActionMgr.SpineAnim != null &&
            Mathf.Approximately(unit.ActionMgr.SpineAnim.timeScale, 0f))
            {
                return TaskStatus.Failure;
            }

            if (Mathf.Approximately(unit.GetUnitProperty("PlayerCharge", 0f), 0))
            {
                return TaskStatus.Failure;
            }

            // A charging flag above 0.1 means an earlier call already armed a charge.
            if (unit.GetUnitProperty("BDPlayerCanCharge_PlayerCharging", 0f) > 0.1f)
            {
                return TaskStatus.Failure;
            }

            var unitCollider = GetComponent<UnitController>().GetComponent<CircleCollider2D>();
            // Distances are measured from just outside the collider: radius 0.5 gives roundR 0.58
            // and a ray length of 2.1 + 0.58 = 2.68.
            float roundR = unitCollider.radius + 0.08f;

            RaycastHit2D[] hits = Physics2D.RaycastAll(unitCollider.transform.position, unit.UnitMovementDirection, ChargeDistance + roundR);
            float fallback = ChargeDistance;
            bool ableToCharge = true;
            if (hits != null && hits.Length > 0)
            {
                // Programmable obstacles, trigger colliders and unit colliders are skipped; only
                // the remaining hits can shorten the landing distance.
                foreach (var hit in hits)
                {
                    if (hit.collider.gameObject.layer == UnitController.ProgrammableObstacleLayer)
                    {
                        continue;
                    }
                    if (hit.collider.isTrigger)
                    {
                        continue;
                    }
                    if (hit.transform.GetComponentInParent<UnitController>() != null)
                    {// collider with player or boss
                        continue;
                    }
                    // player can not charge cross obstacles
                    float hitDistance = hit.distance - roundR;
                    // Example: with roundR 0.58, a hit at 1.58 gives 1.0, so the landing moves in
                    // to 1.0; a hit at 0.5 gives −0.08, and any result at or below zero cancels
                    // the charge.
                    if (hitDistance < fallback)
                    {
                        fallback = hitDistance;
                    }
                    if(fallback <= 0)
                        {
                        ableToCharge = false;
                        break;
                    }
                }
            }

            if (ableToCharge)
            {
                // test if new position is validate, if not, fallback to current position.
                var newHits = Physics2D.OverlapCircleAll(unit.transform.position + unit.UnitMovementDirection.normalized * fallback, GetComponent<UnitController>().GetComponent<CircleCollider2D>().radius + 0.06f);
                // The landing circle sits fallback units ahead, with the collider radius plus
                // 0.06; any overlap that passes the same three filters cancels the charge.
                if (newHits != null && newHits.Length > 0)
                {
                    foreach (var hit in newHits)
                    {
                        if (hit.gameObject.layer == UnitController.ProgrammableObstacleLayer)
                        {
                            continue;
                        }
                        if (hit.isTrigger)
                        {
                            continue;
                        }
                        if (hit.transform.GetComponentInParent<UnitController>() != null)
                        {// collider with player or boss
                            continue;
                        }
                        ableToCharge = false;
                    }
                }
            }

            if (ableToCharge)
            {
                // player can charge over the target, mark the flag.
                var collider = unit.GetComponent<CircleCollider2D>();
                collider.enabled = false; // disable the collider
                unit.AddUnitProperty("BDPlayerCanCharge_PlayerCharging", 1);
            }

            if(OnPlayerCharged != null)
            {
                OnPlayerCharged();
            }

            // Success comes back even when ableToCharge is false; only the collider and the
            // charging property show whether the charge was armed.
            return TaskStatus.Success;
        }
    }
}
