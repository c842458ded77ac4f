/*
 * Lets a physics body be shoved step by step or kicked by the player. Move adds a delta to the
 * body position. If ProgrammableObstacleWater.Sink reports the target as sinking, the object falls
 * instead of moving; otherwise the target is snapped onto an attached PushablePath and passed to
 * MovePosition. OnPickUp records the instance in Current and sends a "kick" event to the player's
 * behavior tree. Kick checks CanKick, rescales an optional barrel hit and runs CoKick. kickRoutine
 * is the shared state that blocks a second kick until CoKick finishes.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Mivador;
using SCBUtility;
using LordeTo;
using SeldaVan;
using UnitSpawn;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using BehaviorDesigner.Runtime;
using Spine.Unity;
using Random = UnityEngine.Random;

namespace LordeTo
{
    [RequireComponent(typeof(Interaction), typeof(Rigidbody2D))]
    public class Pushable : MonoBehaviour, IItemPickUp
    {
        /// <summary>
        /// Raised from Kick only when the object has a WoodBarrelHit, after that hit's duration and
        /// damage are rescaled.
        /// </summary>
        public static event Action OnKicked;

        [SerializeField]
        private GameObject kickFx;

        [SerializeField]
        private GameObject pushFx;

        [SerializeField]
        private GameObject pushCollider;
        
        [SerializeField]
        private GameObject impactEffectObj;
        
        [SerializeField]
        private bool isUnit;

        /// <summary>
        /// Optional hit component from impactEffectObj; when present, each kick rescales its
        /// duration and damage and toggles its damageObj for the flight.
        /// </summary>
        private WoodBarrelHit wbh;
        /// <summary>
        /// Read from wbh on the first kick only, so later kicks scale from the original values
        /// instead of compounding: base damage 10 with modifier 2 gives 20 on every kick, not 20
        /// then 40.
        /// </summary>
        private float? baseKickDuration;
        private int? baseKickDamage;
        private ParticleSystem kfx;
        private ParticleSystem pfx;
        private Rigidbody2D body;
        private Interaction interact;
        private Collider2D box;
        /// <summary>
        /// All colliders on pushCollider, including box when it exists; IgnoreColliders and
        /// DisableColliders work on this whole set.
        /// </summary>
        private Collider2D[] pushColliders;
        private PushablePath path;
        /// <summary>
        /// Non-null while CoKick runs; CanKick refuses any kick while it is set.
        /// </summary>
        private Coroutine kickRoutine;
        
        #region interface
        [SerializeField]
        private UnityEvent OnFreeFall;
        
        [SerializeField]
        private UnityEvent OnGrounded;

        private int? freeFall;
        /// <summary>
        /// The setter fires OnFreeFall when the value goes from null to set and OnGrounded when it
        /// goes from set to null; replacing one non-null value with another fires neither.
        /// </summary>
        public int? FreeFall
        {
            get
            {
                return freeFall;
            }
            set
            {
                if (!freeFall.HasValue && value.HasValue)
                    OnFreeFall.Invoke();

                if (freeFall.HasValue && !value.HasValue)
                    OnGrounded.Invoke();

                freeFall = value;
            }
        }

        /// <summary>
        /// Set by OnPickUp just before the "kick" event is sent to the player's behavior tree.
        /// </summary>
        public static Pushable Current { get; set; }
        #endregion
        
        public Rigidbody2D Body
        {
            get
            {
                return body;
            }
        }
        
        
        #region Interactive interface
        public bool ShowSfx => false;
        public bool Equippable => false;
        public bool DestroyAfterPickup => false;
        public int PickUpPriority => 10;
        public Renderer Renderer => interact.Renderer;
        public HighlightMode HighlightMode => interact.HighlightMode;

        public UnitController TriggerUnitController { get; set; }
        #endregion
        
        void Awake()
        {
            // to know space-arrangement proxy's local-offset
            var offset = Vector2.zero;
            var spaceArrangement = GetComponentInChildren<SpaceArrangement>();
            if (spaceArrangement && spaceArrangement.Owner)
                offset = spaceArrangement.Owner.transform.localPosition;

            kfx = CreateFx(kickFx, offset);
            pfx = CreateFx(pushFx, offset);
            path = GetComponent<PushablePath>();
            body = GetComponent<Rigidbody2D>();
            interact = GetComponent<Interaction>();
            // box is null when pushCollider has no BoxCollider2D, and every later use checks for
            // that.
            box = pushCollider.GetComponent<BoxCollider2D>();
            pushColliders = pushCollider.GetComponents<Collider2D>();

            if (impactEffectObj)
            {
                wbh = impactEffectObj.GetComponent<WoodBarrelHit>();
            }
        }

        /// <summary>
        /// Stops both effects each time the component is enabled, so they play only after ShowFx is
        /// called.
        /// </summary>
        void OnEnable()
        {
            if (kfx)
                kfx.Stop();
            if (pfx)
                pfx.Stop();
        }

        void OnDestroy()
        {
            if (kfx && kfx.isEmitting)
                kfx.Stop();
            if (pfx && pfx.isEmitting)
                pfx.Stop();
            
            if (kfx)
                Destroy(kfx.gameObject, 3f);
            if (pfx)
                Destroy(pfx.gameObject, 3f);
        }

        /// <summary>
        /// Instantiates the prefab as a child at the given local offset and returns its
        /// ParticleSystem already stopped; with no prefab assigned it returns null, which is why
        /// kfx and pfx are null-checked elsewhere.
        /// </summary>
        ParticleSystem CreateFx(GameObject prefab, Vector2 offset)
        {
            ParticleSystem ret = null;
            if (prefab)
            {
                var obj = Instantiate(prefab, transform);
                obj.transform.localPosition = offset;
                ret = obj.GetComponent<ParticleSystem>();
                ret.Stop();
            }
            return ret;
        }

        /// <summary>
        /// Ends the kick effect once squared speed drops below 1, so it shows only while the kicked
        /// object is still moving fast.
        /// </summary>
        void Update()
        {
            if (kfx && kfx.isEmitting)
            {
                if (Body.velocity.sqrMagnitude < 1f)
                    kfx.Stop();
            }
        }

        /// <summary>
        /// The sink test uses the unprojected target, and the path projection runs only when
        /// nothing sinks. Example: on a unit whose controller has a circle collider of radius 0.3,
        /// water is sensed within 0.3 of the target instead of the default 0.1.
        /// </summary>
        public void Move(Vector2 delta)
        {
            if (!Body)
                body = GetComponent<Rigidbody2D>();

            var target = Body.position + delta;

            var sinkSensorRange = 0.1f;
            if (isUnit)
            {
                var ctrl = GetComponentInChildren<UnitController>();
                if (ctrl)
                {
                    if( ctrl.Collider is CircleCollider2D circle)
                    {
                        sinkSensorRange = circle.radius;
                    }
                }
            }

            if (ProgrammableObstacleWater.Sink(target, sinkSensorRange))
            {
                FallInWaterOrCliff();
                return;
            }
            
            if(path)
                target = path.Project(target);

            Body.MovePosition(target);
        }

        /// <summary>
        /// A unit with a UnitHit child is passed to KillBySink and the object is kept. Anything
        /// else, including a unit without UnitHit, is destroyed outright.
        /// </summary>
        void FallInWaterOrCliff()
        {
            if (isUnit)
            {
                var hit = GetComponentInChildren<UnitHit>();
                if(hit)
                {
                    hit.KillBySink();
                    return;
                }
            }

            Destroy(this.gameObject);
        }

        /// <summary>
        /// Has an effect only when a SpaceArrangement child exists; CoKick passes null and 0 to
        /// clear the proxy when the object is kicked.
        /// </summary>
        public void SetSpaceArrangementProxy(SpaceArrangement proxy, int offset)
        {
            var spaceArrangement = GetComponentInChildren<SpaceArrangement>();
            if (spaceArrangement)
            {
                spaceArrangement.Proxy = proxy;
                spaceArrangement.OrderOffset = offset;
            }
        }

        /// <summary>
        /// true plays the push effect; false plays the kick effect together with the kick sound.
        /// </summary>
        public void ShowFx(bool push)
        {
            if (push)
                pfx.Play();
            else
            {
                kfx.Play();
                SoundUtil.Play("action_kick_barrel", gameObject);
            }
        }

        public void HideFx(bool push = true)
        {
            if (push)
                pfx.Stop();
            else
                kfx.Stop();
        }

        public void Notify()
        {
        }

        /// <summary>
        /// Sets collision ignoring between other and every push collider. In the same call box is
        /// disabled while ignoring and re-enabled when ignore is false.
        /// </summary>
        public void IgnoreColliders(Collider2D other, bool ignore = true)
        {
            foreach (var c in pushColliders)
                Physics2D.IgnoreCollision(other, c, ignore);

            if (box)
                box.enabled = !ignore;
        }

        public void DisableColliders()
        {
            foreach (var c in pushColliders)
                c.enabled = false;
        }

        /// <summary>
        /// Refuses while a kick is running or the Interaction is disabled. With no player given, it
        /// uses the unit UnitMgr returns for the client index. It then requires the player's
        /// Direction to point at this object with a dot above 0.6, which is within about 53 degrees
        /// if Direction is a unit vector.
        /// </summary>
        bool CanKick(GameObject player = null)
        {
            if (kickRoutine != null || !interact.enabled)
                return false;

            if (!player)
                player = UnitMgr.shared.GetUnit(GameNetWorkMgr.shared.ClientIndex);
            
            if (!player)
                return false;
            
            var ctrl = player.GetComponent<PlayerPushController>();

            var dot = CalcDotProduct(ctrl);

            return dot > 0.6f;
        }

        /// <summary>
        /// Dot of the controller's Direction with the normalized offset from the player to this
        /// object; positive when this object lies ahead of the player.
        /// </summary>
        float CalcDotProduct(PlayerPushController ctrl)
        {
            var delta = transform.position - ctrl.transform.position;
            return Vector2.Dot(ctrl.Direction, delta.normalized);
        }

        /// <summary>
        /// Does nothing when CanKick fails. Barrel duration and damage are rewritten on each kick
        /// from the cached base values times abilityModifier: base duration 0.4 with modifier 1.5
        /// becomes 0.6, and damage is rounded to an int.
        /// </summary>
        public void Kick(GameObject player)
        {
            if(CanKick(player))
            {
                var ctrl = player.GetComponent<PlayerPushController>();

                // something to do with the wood barrel
                if (wbh != null)
                {
                    if (!baseKickDuration.HasValue)
                        baseKickDuration = wbh.m_duration;
                    wbh.m_duration = baseKickDuration.Value * ctrl.abilityModifier;
                    
                    var unitCtrl = wbh.damageObj.GetComponent<UnitController>();

                    if (!baseKickDamage.HasValue)
                        baseKickDamage = unitCtrl.DefaultDamage;
                    unitCtrl.DefaultDamage = Mathf.RoundToInt(baseKickDamage.Value * ctrl.abilityModifier);
                    
                    // trigger event
                    OnKicked?.Invoke();
                }
                
                ShowFx(false);
                kickRoutine = StartCoroutine(CoKick(ctrl));
            }
        }

        /// <summary>
        /// Starts from the controller's Direction and considers enemies ahead of it (dot &gt; 0),
        /// most aligned first. Linecasts against the Default, Destructible and Water layers skip
        /// triggers and anything under the player's root. The most aligned enemy with no remaining
        /// hits is the candidate. With no such enemy, Direction is returned unchanged.
        /// </summary>
        Vector2 AutoAim(PlayerPushController ctrl, float duration, float drag)
        {
            var initForce = ctrl.KickForce;

            var initDis = initForce * duration;

            // proven by differentiation
            var smooth = drag / Body.mass;
            
            var decay = initForce / smooth;
            
            var dir = ctrl.Direction;
            var start = (Vector2)transform.position;

            // water layer are primarily for slope locomotion
            // water is a kinda check-point for enemies, so ignored here
            var ignoreMask = LayerMask.GetMask("Default", "Destructible", "Water");
            var directions = UnitMgr.shared.GetAllEnemies()
                .Select(m => new { Unit = m, Dir = ((Vector2)m.transform.position - start).normalized })
                .Select(m => new
                {
                    m.Unit,
                    m.Dir,
                    Dot = Vector2.Dot(m.Dir, dir),
                    Hits = Physics2D.LinecastAll(start, m.Unit.transform.position, ignoreMask)
                        .Where(h => !h.collider.isTrigger && h.transform.root != ctrl.transform),
                })
                .Where(m => m.Dot > 0f)
                .OrderByDescending(m => m.Dot);

            if (directions.Any(m => !m.Hits.Any()))
            {
                var qualified = directions.First(m => !m.Hits.Any());

                // A dot above 0.8 means within about 37 degrees, so the kick aims straight at the
                // enemy; wider angles only bend toward it.
                if (qualified.Dot > 0.8f)
                {
                    dir = qualified.Dir;
                }
                else
                {
                    // Example: an enemy 60 degrees to the left has a dot of 0.5, so the direction
                    // turns 36.5 degrees toward it rather than the full 60.
                    var angle = Vector2.SignedAngle(dir, qualified.Dir);
                    angle = Mathf.Clamp(angle, -36.5f, 36.5f);
                    dir = Quaternion.AngleAxis(angle, Vector3.forward) * dir;
                }
            }

            return dir;
        }

        /// <summary>
        /// Launches the body at KickForce along the aimed direction with drag removed so the speed
        /// holds during the half-second flight. Meanwhile box is disabled and the barrel's damage
        /// object is enabled. After the wait, the player's push ends. The object either falls if it
        /// stands on sinking ground, or gets drag 10 to bring it to rest and has its collider and
        /// damage changes undone. Clearing kickRoutine at the end lets CanKick succeed again.
        /// </summary>
        IEnumerator CoKick(PlayerPushController ctrl)
        {
            var drag = 10f;
            var duration = 0.5f;
            var dir = AutoAim(ctrl, duration, drag);

            Body.drag = 0;
            Body.velocity = dir * ctrl.KickForce;
            
            if (box)
                box.enabled = false;

            if (wbh != null)
            {
                if (wbh.damageObj)
                    wbh.damageObj.SetActive(true);
            }
            
            ctrl.IsPushing = false;
            SetSpaceArrangementProxy(null, 0);
            
            yield return new WaitForSeconds(duration);
            
            ctrl.StopPush();
            
            
            if (ProgrammableObstacleWater.Sink(Body.position, 0.1f))
            {
                FallInWaterOrCliff();    
            }
            else
            {
                Body.drag = drag;

                if (box)
                    box.enabled = true;

                if (wbh != null)
                {
                    if (wbh.damageObj)
                        wbh.damageObj.SetActive(false);
                }
            }

            kickRoutine = null;
        }

        /// <summary>
        /// Turns an interaction pickup into a kick request. If the local client's unit can kick and
        /// has a BehaviorTree, this instance becomes Current and the tree receives "kick";
        /// otherwise nothing changes.
        /// </summary>
        public void OnPickUp()
        {
            var unit = UnitMgr.shared.GetUnit(GameNetWorkMgr.shared.ClientIndex);

            if (!CanKick(unit))
                return;

            var tree = unit.GetComponent<BehaviorTree>();
            if (tree)
            {
                Current = this;
                tree.SendEvent("kick");
            }
        }

        public void OnDropOff()
        {
        }

        /// <summary>
        /// The this check covers a destroyed component. The highlight shows only when focused and a
        /// kick is possible, and the return value reports kick availability regardless of focus.
        /// </summary>
        public bool Highlight(bool focus)
        {
            var can = this && CanKick();
            
            interact.Highlight(focus && can);

            return can;
        }
    }
}
