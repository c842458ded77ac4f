/*
 * Spawns a thrown copy of Prefab when a player unit's offence collider enters this trigger. The
 * kick counts only while the static Enabled flag is set, or while the unit is in its attack4
 * action holding a TwoHandSword. It aims at the nearest enemy in front of the kicker, or two units
 * past the kicker. Throw sets the thrower and direction on the new object, raises OnKicked, starts
 * the hit effect on the thrower and then calls Destroy on the parent IKickable.
 */
using Spine.Unity;
using System;
using System.Collections;
using UnityEngine;
using NorviLor;
using SeldaVan;
using SCBUtility;

public class KickBombToUnit : MonoBehaviour
{
    public GameObject Prefab;

    /// <summary>
    /// Static, so the 0.3 s OnKicked throttle in Throw is shared by every instance, not kept per
    /// object.
    /// </summary>
    private static float lastEventTime;

    private static SkeletonAnimation sfx;

    private ISimulation simulation;

    public static bool Enabled { get; set; }

    public static event Action OnKicked;

    private void Awake()
    {
        if (!sfx)
        {
            sfx = Resources.Load<SkeletonAnimation>("VisualEffect/Baseball");
        }
        simulation = GetComponentInParent<ISimulation>();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.layer != LayerMask.NameToLayer("PlayerUnitOffence"))
        {
            return;
        }
        var uc = other.gameObject.GetComponentInParent<UnitController>();
        if (!uc)
        {
            return;
        }
        var weapon = uc.Weapons.CurWeapon();
        if (weapon == null)
        {
            return;
        }
        // A two-handed sword in attack4 kicks even while Enabled is false.
        var ishit = weapon.CategoryName.Equals("TwoHandSword") && uc.ActionMgr.ActiveActionCategory.CurAction.Equals("attack4");

        if (!Enabled && !ishit)
        {
            return;
        }

        var pos = uc.transform.position;
        var facingDir = UnitUtility.Oritation2Direction(uc.Orientation);

        bool hicked = false;
        Vector3 targetPos = pos;
        if (simulation != null)
        {
            // Homing applies only when the parent ISimulation moves faster than about 0.55
            // (squared 0.3). The filter keeps enemies within 5 whose offset from the kicker has a
            // dot product above 0.6 with the facing direction.
            if (simulation.Velocity.sqrMagnitude > 0.3f)
            {
                var e = PickUpStone.NearestEnemy(uc.transform, 5, (aima) =>
                {
                    var d = aima.transform.position - pos;
                    return Vector2.Dot(facingDir, d) > 0.6f;
                });
                if (e)
                {
                    hicked = true;
                    targetPos = e.transform.position;
                }
            }
        }

        if (!hicked)
        {
            // With no target, this aims 2 units past the kicker along the kicker-to-object line.
            // For example, kicker (0,0) and object (1,0) give a target of (2,0).
            targetPos += Vector3.Normalize(transform.position - pos) * 2;
        }
        
        Throw(uc, targetPos, 3);
    }

    private void Throw(UnitController thrower, Vector3 targetpos ,float speed)
    {
        var obj = Instantiate(Prefab);
        obj.transform.position = transform.position;
        var pickup = obj.GetComponent<IPickupCommon>();
        if (pickup != null)
        {
            pickup.UC = thrower;
            pickup.UnitDirection = targetpos - transform.position;
        }

        var throper =  obj.GetComponent<IThrowItem>();
        if (throper != null)
        {
            throper.Thrower = thrower;
            // Distance is capped at 5, so a target 8 units away yields a direction of length 5.
            throper.ThrowItemDirection = (Vector3.ClampMagnitude(targetpos - transform.position, 5));
            if (throper is SeldaVan.ThrowStone)
            {
                (throper as SeldaVan.ThrowStone).Direction = throper.ThrowItemDirection;
                (throper as SeldaVan.ThrowStone).ThrowItem();
            }
        }

        if (lastEventTime <= Time.time)
        {
            lastEventTime = Time.time + 0.3f;
            OnKicked?.Invoke();
        }

        thrower.StartCoroutine(CoShowEffect());
        AkSoundEngine.PostEvent("Play_character_DST", thrower.gameObject);

        var kick = GetComponentInParent<IKickable>();
        kick?.Destroy();
    }

    private IEnumerator CoShowEffect()
    {
        // The moving variant of the effect is chosen when the root's ThrowStone body has a squared
        // speed above 1.
        var air = false;
        // calculate air mode
        if (transform.root.GetComponent<IThrowItem>() is SeldaVan.ThrowStone s)
        {
            if(s.Sim2D)
            air = s.Sim2D.velocity.sqrMagnitude > 1;
        }

        if(!sfx)
        {
            yield break;
        }
        var spine = Instantiate(sfx);
        spine.transform.position = transform.position;
        spine.transform.rotation = Quaternion.AngleAxis(UnityEngine.Random.Range(0, 360), Vector3.forward);

        // One above the position-based order, so the effect draws over whatever sorts at this
        // spot.
        spine.GetComponent<Renderer>().sortingOrder = SpaceArrangementUtil.Position2SortingOrder(transform.position) + 1;

        yield return null;

        var anim = air ? "moving_unatt_eff" : "unatt_eff";
        // Plays once without looping, and the Complete handler destroys this effect instance.
        spine.AnimationState.SetAnimation(0, anim, false).Complete += (entry) => {
            Destroy(spine.gameObject);
        };
    }
}
