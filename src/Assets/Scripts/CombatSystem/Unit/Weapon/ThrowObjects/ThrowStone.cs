/*
 * A thrown stone that is launched by ThrowItem. Start only wires the eases, and Update stays idle
 * until _start is set. Anim rides an eased arc with an extra hump above the Shadow while the
 * rigidbody slides with gravity off. Each landing bounces and checks for water. AfterConsume waits
 * up to 10 s for the motion to stop, spawns a pickup where Anim ended, and destroys the stone.
 */
using System.Collections;
using Mivador;
using SCB;
using NorviLor;
using UnityEngine;


namespace SeldaVan
{
    public class ThrowStone : MonoBehaviour, IThrowItem, ISimulation, IKickable
    {
        public GameObject PrefabPickUpStone;
        public bool AutoDestroy = true;
        public float Speed = 2;
        public float Height = 0.4f;
        public Rigidbody2D Sim2D;
        public GameObject Shadow;
        public GameObject Anim;
        private readonly SCBEase<Vector3> _ease = new SCBEase<Vector3>();
        private readonly SCBEase<Vector3> _ease2 = new SCBEase<Vector3>();
        private SCBEase.EaseType et = SCBEase.EaseType.linear;
        private bool _start;
        private int count = 0;
        public Vector2 Direction;

        /// <summary>
        /// AfterConsume also cancels both eases. This covers destruction through Destroy(), the
        /// water branch or other paths.
        /// </summary>
        private void OnDestroy()
        {
            _ease.Cancel();
            _ease2.Cancel();
        }

        public Vector3 ThrowItemDirection { get; set; }
        
        public IItem TheItem { get; set; }
        

        private float _curveHeight = 0;
        private void Start()
        {
            // The hump peaks at a quarter of Height, so Height 0.4 gives 0.1.
            _curveHeight = Height / 4;

            _ease.OnEasing += percent =>
            {
                var height = Mathf.Lerp(Height, 0, percent);
                var pos = this.Shadow.transform.position;
                pos.y += height;

                // A triangular hump rises from 0 to _curveHeight over the first half and falls
                // back over the second. At percent 0.5 with Height 0.4, Anim is 0.2 + 0.1 = 0.3
                // above the Shadow.
                if (percent <= 0.5f)
                    pos.y += Mathf.Lerp(0, this._curveHeight, percent * 2);
                else
                    pos.y += Mathf.Lerp(this._curveHeight, 0, (percent - 0.5f) * 2);
                this.Anim.transform.position = pos;
                this.Anim.transform.eulerAngles = this.Sim2D.transform.eulerAngles;
            };
            _ease.OnFinish += () =>
            {
                var pos = this.Shadow.transform.position;
                this.Anim.transform.position = pos;
                this.Anim.transform.eulerAngles = this.Sim2D.transform.eulerAngles;
                Sim2D.velocity *= 0.3f;
                // The first two landings replay 0.1 s hops with almost no height and no hump. The
                // third starts the braking ease.
                count++;
                
                if (count == 1)
                {
                    Height = 0.01f;
                    _curveHeight = 0f;
                    _ease.StartEasing(0.1f, et);
                }
                else if (count == 2)
                {
                    Height = 0;
                    _curveHeight = 0;
                    _ease.StartEasing(0.1f, et);
                }
                else
                {
                    _ease2.StartEasing(0.08f, et);    
                }

                // Every landing checks for water. A sinking stone stops its physics and is
                // destroyed after 0.03 s. Otherwise, any UnitController object under the stone is
                // destroyed.
                if (ProgrammableObstacleWater.Sink(pos, 0.03f))
                {
                    Sim2D.isKinematic = true;
                    Destroy(this.gameObject, 0.03f);
                }
                else
                {
                    var unit = GetComponentInChildren<UnitController>();
                    if (unit)
                    {
                        Destroy(unit.gameObject);
                    }
                }
            };
            
            _ease2.OnEasing += percent =>
            {
                if (this.gameObject != null)
                {
                    Sim2D.velocity = Vector2.Lerp(Sim2D.velocity, Vector2.zero, percent);
                }
            };
            _ease2.OnFinish += () =>
            {
                if (this.gameObject != null)
                {
                    Sim2D.velocity = Vector2.zero;
                    Sim2D.isKinematic = true;
                    // Deactivates the GameObject that owns the rigidbody once it has braked to a
                    // stop.
                    Sim2D.gameObject.SetActive(false);
                }
            };
        }

        private float _internalTimer;

        private void Update()
        {
            // The timer counts from the first frame, before the launch, because it runs ahead of
            // the _start check. The trigger handler reads it to ignore the first 0.1 s.
            _internalTimer += Time.deltaTime;
            
            if (!_start)
            {
                return;
            }

            var pos = this.Sim2D.transform.position;
            Shadow.transform.position = pos;
            
            if (_ease.IsFinished)
            {
                Anim.transform.position = pos;
                Anim.transform.eulerAngles = this.Sim2D.transform.eulerAngles;
            }
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            if (Application.isEditor)
                Debug.LogFormat("enter collision with {0}", other.gameObject.name);
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            // 避开使用者的碰撞时间
            if (_internalTimer <= 0.1f)
                return;
         
            if (collision.gameObject.layer == LayerMask.NameToLayer("PlayerUnitDefence") ||
                collision.gameObject.layer == LayerMask.NameToLayer("EnemyUnitDefence"))
            {
            }
        }


        /// <summary>
        /// Direction is normalized, so the stone starts 0.3 units ahead of its spawn point and the
        /// arc ease lasts 0.5 s for any non-zero Direction. A zero Direction gives no movement and
        /// a zero-length ease.
        /// </summary>
        virtual public void ThrowItem()
        {
            _start = true;
            gameObject.SetActive(true);
            this.Sim2D.gravityScale = 0;
            this.Sim2D.isKinematic = false;

            var direction = Direction.normalized;
            this.transform.position += (Vector3)(direction.normalized * 0.3f);

            Anim.transform.position = this.transform.position + new Vector3(0, Height, 0);
            this.Sim2D.AddTorque(0.5f * direction.normalized.magnitude);
            this.Sim2D.velocity = direction * Speed;
            _ease.StartEasing(0.5f * direction.magnitude, this.et);
            CoroutineUtil.shared.StartCoroutine(AfterConsume());
        }

        /// <summary>
        /// The 10 s cap ends the wait even if the body never settles. A still-existing body is
        /// frozen and swapped for a pickup before the stone destroys itself.
        /// </summary>
        private IEnumerator AfterConsume()
        {
            float tmpTimer = 0;
            while (this.Sim2D!=null && !this.Sim2D.IsSleeping() && this.Sim2D.velocity.magnitude > 0.1f)
            {
                
                tmpTimer += Time.deltaTime;
                if (tmpTimer>10)
                {
                    break;
                }
                
                yield return null;
            }

            if (this.Sim2D!=null)
            {
                this.Sim2D.isKinematic = true;
                CreatePickup();
            }
           
            _ease.Cancel();
            _ease2.Cancel();
            
            if (this)
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// The pickup appears at the visual Anim position rather than at the rigidbody. It copies
        /// the stone's scale and, when AutoDestroy is set, is removed after 5 s.
        /// </summary>
        private void CreatePickup()
        {
            if (this.PrefabPickUpStone != null)
            {
                var obj = Instantiate(this.PrefabPickUpStone);
                obj.transform.position = this.Anim.transform.position;
                obj.transform.localScale = this.transform.localScale;
                if (this.AutoDestroy)
                {
                    Destroy(obj, 5);
                }
            }
        }

        /// <summary>
        /// A parameterless overload that destroys the whole GameObject, not just this component.
        /// </summary>
        public void Destroy()
        {
            Destroy(this.gameObject);
        }

        public UnitController Thrower { get; set; }
        /// <summary>
        /// Reads straight from the rigidbody on each access.
        /// </summary>
        public Vector2 Velocity => this.Sim2D.velocity;
    }
}
