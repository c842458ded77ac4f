/*
 * Drops a physical 3D apple that stuns the first player-defence unit its 2D footprint overlaps,
 * then becomes a selectable bonus once it comes to rest. Awake caches the child components. Start
 * lines the apple and floor up with the active camera and waits for the body to sleep. Meanwhile
 * FixedUpdate checks for a player hit every physics step, and droppedOnPlayer limits the stun to
 * one per drop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LordeTo;
using SeldaVan;

namespace NorviLor {
    public class ApplePickup : MonoBehaviour {
    [SerializeField]
    private int damage = 10;
    [SerializeField]
    private float duration = 5f;
    [SerializeField]
    private float bounce = 2f;

    private Rigidbody apple3d;
    private BoxCollider floor;
    private SphereCollider sphere;
    private Collider2D[] collider2Ds;
    private int playerHitLayerMask;
    private bool droppedOnPlayer;
    private PathBonus bonus;

    void Awake() {
        // One slot is enough because only the first overlapping collider is ever inspected.
        collider2Ds = new Collider2D[1];
        playerHitLayerMask = LayerMask.GetMask("PlayerUnitDefence");
        floor = GetComponentInChildren<BoxCollider>();
        sphere = GetComponentInChildren<SphereCollider>(true);
        apple3d = GetComponentInChildren<Rigidbody>(true);
        bonus = GetComponentInChildren<PathBonus>(true);
    }

    IEnumerator Start() {
        Vector2 pos = transform.position;
        if (CameraFollower.active) {
            Vector3 cameraPos = CameraFollower.active.transform.position;
            pos.x = cameraPos.x;
            // Only x follows the camera; y keeps the pickup's height, and z becomes zero because
            // pos is a Vector2.
            apple3d.transform.position = pos;
            floor.transform.position = cameraPos + Vector3.down * 0.1f;
        }

        apple3d.gameObject.SetActive(true);
        // The bonus is placed only once the body sleeps, so it appears where the apple actually
        // settled.
        while (!apple3d.IsSleeping()) {
            yield return null;
        }

        floor.gameObject.SetActive(false);
        apple3d.gameObject.SetActive(false);

        bonus.transform.localPosition = apple3d.transform.localPosition;
        bonus.gameObject.SetActive(true);
    }

    void FixedUpdate() {
        if (droppedOnPlayer || !apple3d.gameObject.activeInHierarchy)
            return;

        if (Physics2D.OverlapCircleNonAlloc(apple3d.position, sphere.radius, collider2Ds, playerHitLayerMask) > 0) {
            var hit = collider2Ds[0].GetComponent<UnitHit>();
            if (hit) {
                StunUnit(hit);
                droppedOnPlayer = true;
                // Integer Random.Range gives -30 to 29 degrees around straight up. The push scales
                // with squared speed: at speed 3 and bounce 2 the force is 9 × 2 = 18.
                Vector3 rDirection = Quaternion.AngleAxis(Random.Range(-30, 30), Vector3.forward) * Vector2.up;
                apple3d.AddForce(apple3d.velocity.sqrMagnitude * bounce * rDirection);
            }
        }
    }

    private void StunUnit(UnitHit hit) {
        var stun = new BuffStunSpecial_Handler() {
            MaxBuffCount = 1,
            Duration = duration,
            Target = IBuffTargetEnum.TARGET,
            BuffType = BuffMgr.BuffEnum.STUN,
        };
        hit.DealDamage(damage, null, stun, true, null);
    }

    /// <summary>
    /// Raises drag only when the apple itself is in the collision, damping it so it can come to
    /// rest.
    /// </summary>
    public void OnAppleGrounded(Collision other) {
        if (other.rigidbody == apple3d) {
            apple3d.drag = 5f;
            apple3d.angularDrag = 2f;
        }
    }

    public void ShowSelection() {
        bonus.CreateRelics3in1(SCBUI.UIRelicSelector.BackgroundMode.DarkNight);
    }
}}
