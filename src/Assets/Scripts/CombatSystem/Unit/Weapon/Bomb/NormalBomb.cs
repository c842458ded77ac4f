/*
 * A thrown bomb that slides its 2D rigidbody across the plane with gravity off, while the visual
 * Anim object is eased from Height down onto the Shadow to fake an arc. Awake applies item
 * configuration and pushes duration, damage and scale to serialized events before Start launches
 * the body. When the first ease ends, two short bounces follow, then a second ease brings the body
 * to rest and raises OnGrounded. In parallel, a coroutine waits for the body to settle, tests for
 * water, and then either destroys the bomb or calls Explode, which hands control to a
 * BehaviorTree.
 */
using System.Collections;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using Mivador;
using SCB;
using SCBInput;
using NorviLor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace SeldaVan
{
    public class NormalBomb : MonoBehaviour, IPickupCommon, IThrowItem, IAimConfig
    {
        [SerializeField]
        private int m_id;
        public float Speed = 2;
        public float Height = 0.4f;
        public string Name;
        public Rigidbody2D Sim2D;
        public GameObject Shadow;
        public GameObject Anim;
        private readonly SCBEase<Vector3> _ease = new SCBEase<Vector3>();
        private readonly SCBEase<Vector3> _ease2 = new SCBEase<Vector3>();
        public UnityEvent OnGrounded;
        public CircleCollider2D DamageCollider;
        [SerializeField] private float maxTravelDistance = 20;
        /// <summary>
        /// Static and shared by every bomb. It scales both MaxDistance and the launch velocity set
        /// in Start.
        /// </summary>
        [System.NonSerialized] public static System.Func<float> MaxDistanceMultiplier = () => 1;
        public float MaxDistance => maxTravelDistance * MaxDistanceMultiplier();
        private SCBEase.EaseType et = SCBEase.EaseType.easeInSine; 
        private const float accel = 4;
        
         #region 物品配置
        [ItemConfig(Param = "半径")]
        private float radius = 1;
        [ItemConfig(Param = "伤害")] 
        private float damage = 100;
        [ItemConfig(Param = "持续时间")]
        private float duration = 3;
        
        private const string radiusKey = "半径";
        
        /// <summary>
        /// The serialized radius is replaced by the configured value when m_id is positive and the
        /// lookup returns non-null, then multiplied by the global modifier. For example, a
        /// configured value of 1.5 with radiusModifier 2 gives 3.
        /// </summary>
        public float Radius { 
            get 
            {
                float tempRadius = radius;
                if (this.m_id > 0)
                {
                    var val = ItemConfigAttribute.GetValue(this.m_id, NormalBomb.radiusKey);
                    if (val != null)
                    {
                        tempRadius = (float)val;
                    }
                }
                return tempRadius * BombExtraProperties.radiusModifier;
            }
        }
         
        [SerializeField]
        private SCB.ScaleConfigEvent OnScaleConfig;
        [SerializeField]
        private SCB.DamageConfigEvent OnDamageConfig;
        [SerializeField]
        private SCB.DurationConfigEvent OnDurationConfig;
         #endregion
        
        public UnitController UC { get; set; }

        public Vector3 UnitDirection { get; set; }

        public Vector3 TargetPosition { get; set; }

        UnitController IThrowItem.Thrower { get; set; }

        Vector3 IThrowItem.ThrowItemDirection { get; set; }
        
        IItem IThrowItem.TheItem { get; set; }

        #region 物品配置

        private void Awake()
        {
            // With id 0 the fields keep their serialized defaults, but the three config events
            // below still fire with them.
            if (this.m_id == 0) Debug.LogError("Missing DB id: "+Name);
            else ItemConfigAttribute.Configure(this, m_id);
            
            this.OnDurationConfig.Invoke(this.duration);
            // Damage is scaled by the radius modifier and truncated. For example, 100 with a
            // modifier of 1.5 sends 150.
            this.OnDamageConfig.Invoke((int)(this.damage * BombExtraProperties.radiusModifier));
            var tempRadius = this.Radius;
            // Radius drives x and y of the scale, and z stays 1.
            this.OnScaleConfig.Invoke(new Vector3(tempRadius, tempRadius, 1));
        }
        #endregion

        private void Start()
        {
            if (BombExtraProperties.radiusModifier > 1)
            {
                BombExtraProperties.ReleaseBomb();
            }
            if (DamageCollider)
            {
                var bf = DamageCollider.GetComponent<Utility_BuffBase>();
                // An ICE buff on the damage collider sets freeze, so that a bomb landing in water
                // explodes instead of being removed.
                if (bf && bf.BuffType == BuffMgr.BuffEnum.ICE)
                {
                    freeze = true;
                }
            }
          
            Vector2 targetPos = Vector2.zero;
            // Lifts Anim above the Shadow by a height that shrinks from Height to 0 as percent
            // goes from 0 to 1. It returns early once Shadow is gone.
            _ease.OnEasing += percent =>
            {
                if (!Shadow) return;
                float height = Mathf.Lerp(Height, 0, percent);
                var pos = Shadow.transform.position;
                pos.y += height;
                Anim.transform.position = pos;
                Anim.transform.eulerAngles = this.Sim2D.transform.eulerAngles;
            };
            // Each landing snaps Anim to the Shadow and keeps 30% of the velocity. The first and
            // second landings restart this ease as 0.05 s hops of height 0.1 and 0.05. From the
            // third on, the braking ease runs instead. Height is overwritten here, so later ones
            // use the reduced value.
            _ease.OnFinish += () =>
            {
                if (!Shadow) return;
                var pos = Shadow.transform.position;
                Anim.transform.position = pos;
                if (Sim2D)
                {
                    Anim.transform.eulerAngles = this.Sim2D.transform.eulerAngles;
                    Sim2D.velocity *= 0.3f;
                }
                count++;
                if (count == 1)
                {
                    Height = 0.1f;
                    _ease.StartEasing(0.05f, et);
                }
                else if (count == 2)
                {
                    Height = 0.05f;
                    _ease.StartEasing(0.05f, et);
                }
                else
                {
                    _ease2.StartEasing(0.08f, et);
                }
            };
            
            // The current velocity is lerped again every frame, so it decays toward zero faster
            // than linearly.
            _ease2.OnEasing += percent =>
            {
                if (Sim2D)
                    Sim2D.velocity = Vector2.Lerp(Sim2D.velocity, Vector2.zero, percent);
            };
            // Stops and disables the physics body before notifying listeners through OnGrounded.
            _ease2.OnFinish += () =>
            {
                if (Sim2D)
                {
                    Sim2D.velocity = Vector2.zero;
                    Sim2D.isKinematic = true;
                    Sim2D.simulated = false;
                }
            
                OnGrounded.Invoke();
            };
            
            if (Sim2D)
            {
                Sim2D.gravityScale = 0;
            }

            // The input axes are the default direction; a bomb thrown by a unit uses UnitDirection
            // instead.
            Vector2 direction = new Vector2(InputMgr.shared.Horizontal, InputMgr.shared.Vertical);


            if (UC != null)
            {
                direction = UnitDirection;
            }

            Anim.transform.position = this.transform.position + new Vector3(0, Height, 0);
            float ease = 1;
            
            // A direction of magnitude 2 gives 2 / 4 = 0.5 s of flight.
            var easingtime = direction.magnitude / accel;
            if (this.Sim2D)
            {
                targetPos = Sim2D.position;
                Sim2D.AddTorque(0.5f * direction.normalized.magnitude);
                Sim2D.velocity = direction * Speed * MaxDistanceMultiplier();
            
                // Predicts where the body will be when the ease ends, with 0.02 s of slack. The
                // ratio of the target distance to that predicted distance shortens the flight for
                // near targets. For example, start (0,0), direction (2,0), Speed 2 and multiplier
                // 1 give velocity (4,0) and a predicted point at 2.08. A target 1 unit away gives
                // ease ≈ 0.48, so the flight lasts about 0.24 s. Farther targets clamp to 1, and
                // without Sim2D ease stays 1.
                var deltaPos = targetPos + Sim2D.velocity * (easingtime + 0.02f);
            
                ease = Vector2.Distance(TargetPosition, targetPos)/Vector2.Distance(deltaPos,targetPos);
            }
           
            _ease.StartEasing(easingtime*Mathf.Clamp01(ease), et);
            // The coroutine runs on the shared runner rather than on this bomb, which is why
            // AfterConsume re-checks Sim2D after waiting.
            CoroutineUtil.shared.StartCoroutine(AfterConsume());
        }


        private void Update()
        {
            // Shadow tracks the body only while it is awake. Anim joins it once the arc ease has
            // finished.
            if (this.Sim2D && Sim2D.IsAwake())
            {
                var pos = this.Sim2D.transform.position;
                Shadow.transform.position = pos;
                
                if (_ease.IsFinished)
                {
                    Anim.transform.position = pos;
                    Anim.transform.eulerAngles =
                        this.Sim2D.transform.eulerAngles;
                }
            }
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
        }

        private int count = 0;

        // 触及禁区被炸
        private bool exploded = false;

        // 碰撞机关
        private void OnTriggerEnter2D(Collider2D other)
        {
            // Colliders belonging to the throwing unit are ignored.
            var unit = other.gameObject.GetComponentInParent<UnitController>();
            
            if (unit !=null && unit == this.UC)
                return;
            
            var beTrigger = other.GetComponent<Rigidbody2D>() == this.Sim2D;
            
        }
        

        private bool freeze = false;
        
        /// <summary>
        /// Waits until the body sleeps or slows to 0.1 or less, and stops if it has been destroyed.
        /// If the water check succeeds, a frozen bomb explodes once and any other bomb is
        /// destroyed. On dry ground, it explodes after 0.2 s unless it has already exploded.
        /// </summary>
        private IEnumerator AfterConsume()
        {
            // 等投掷减速至少
            while (this.Sim2D && !this.Sim2D.IsSleeping() && this.Sim2D.velocity.magnitude > 0.1f)
            {
                yield return null;
            }
            if (!this.Sim2D)
            {
                yield break;
            }
            
            var result = ProgrammableObstacleWater.Sink(this.Sim2D.position, 0.03f);
            if (result)
            {
                 if(freeze){
                     if (!this.exploded)
                     {
                         this.Explode(0);
                     }
                 }else{
                     Destroy(this.gameObject);
                 }
            }
            else
            {
                yield return new WaitForSeconds(0.2f);
                if (!exploded)
                {
                    this.Explode(0);
                }
            }
            
        }

        /// <summary>
        /// exploded is set first so the coroutine will not trigger a second explosion. The delay
        /// reaches the BehaviorTree through its "wait" variable before the tree is enabled.
        /// </summary>
        public void Explode(float delay)
        {
            exploded = true;
            
            if (this.Sim2D)
            {
                this.Sim2D.isKinematic = true;
            }

            if (!this)
            {
                return;
            }

            BehaviorTree tree = GetComponent<BehaviorTree>();
            SharedVariable raycastWaitDurationVar = tree.GetVariable("wait");
            if (raycastWaitDurationVar != null)
            {
                raycastWaitDurationVar.SetValue(delay);
            }
            tree.enabled = true;
        }
        

        /// <summary>
        /// Stops each particle system found on this object and its children.
        /// </summary>
        public void StopAllParticles()
        {
            ParticleSystem[] particles = this.GetComponentsInChildren<ParticleSystem>();
            foreach (var p in particles)
            {
                p.Stop();
            }
        }
    }
}
