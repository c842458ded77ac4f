/*
 * Throwable bomb item whose consume press spawns a copy. The copy slides on a 2D physics body
 * while a separate sprite bounces above its shadow. OnConsumeBtnDown clones the object, gives the
 * clone the same Mgr, and two frames later calls _OnConsumeBtnDown on it, which launches Sim2D in
 * the input direction and starts the first bounce ease. Each bounce finish lands the sprite and
 * slows the body; after the third, a second ease drains the velocity and deactivates Sim2D.
 * AfterConsume waits for the body to stop and then enables the behavior tree, while Anim stays in
 * UnitMgr's FakePlayers until the object is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using Mivador;
using SCB;
using SCBInput;
using NorviLor;
using UnitSpawn;
using UnityEngine;

namespace SeldaVan
{
    public class MeatBomb : ItemBase
    {
        public float Speed = 2f;
        public float Height = 0.4f;
        public Rigidbody2D Sim2D;
        public GameObject Detection;
        public GameObject Shadow;
        public GameObject Anim;
        public GameObject Boom;

        /// <summary>
        /// _ease times each bounce, _ease2 the final slowdown; et is the curve both use.
        /// </summary>
        SCBEase<Vector3> _ease = new SCBEase<Vector3>();
        SCBEase<Vector3> _ease2 = new SCBEase<Vector3>();
        SCBEase.EaseType et = SCBEase.EaseType.easeInSine;
        bool _start = false;
        /// <summary>
        /// Number of finished bounces, which picks the next bounce height.
        /// </summary>
        int count = 0;

        void Start()
        {
            // Mathf.Lerp clamps percent, so 0 puts the sprite Height above the shadow and 1 puts
            // it on the shadow; Boom follows the same point.
            _ease.OnEasing += (percent) =>
            {
                var h = Mathf.Lerp(Height, 0, percent);
                var pos = Shadow.transform.position;
                pos.y += h;
                Anim.transform.position = pos;
                Anim.transform.eulerAngles = Sim2D.transform.eulerAngles;
       
                Boom.transform.position = pos;
                Boom.transform.eulerAngles = Sim2D.transform.eulerAngles;
            };
            _ease.OnFinish += () =>
            {
                var pos = Shadow.transform.position;
                Anim.transform.position = pos;
                Anim.transform.eulerAngles = Sim2D.transform.eulerAngles;
       
                Boom.transform.position = pos;
                Boom.transform.eulerAngles = Sim2D.transform.eulerAngles;

                // Each landing keeps 30% of the body's speed, so 2 units/s becomes 0.6.
                Sim2D.velocity *= 0.3f;

                // The first finish starts a 0.1-high bounce and the second a 0.05-high one, each
                // lasting 0.05; the third finish hands over to _ease2.
                ++count;
                if(count == 1)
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
            _ease2.OnEasing += (percent) =>
            {
                // Each tick lerps from the already reduced velocity, so speed falls faster than a
                // straight line before OnFinish zeroes it.
                Sim2D.velocity = Vector2.Lerp(Sim2D.velocity, Vector2.zero, percent);
            };
            _ease2.OnFinish += () => 
            {
                Sim2D.velocity = Vector2.zero;
                Sim2D.isKinematic = true;
                Sim2D.gameObject.SetActive(false);
            };

        }

        void Update()
        {
            if (!_start)
                return;

            // The shadow always tracks the body; the sprite and Boom are snapped to it only
            // between eases, because during an ease the OnEasing handler places them.
            var pos = Sim2D.transform.position;
            Shadow.transform.position = pos;
            if (_ease.IsFinished)
            {
                Anim.transform.position = pos;
                Anim.transform.eulerAngles = Sim2D.transform.eulerAngles;

                Boom.transform.position = pos;
                Boom.transform.eulerAngles = Sim2D.transform.eulerAngles;
            }
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            // Every collision keeps 40% of the body's speed.
            Sim2D.velocity *= 0.4f;
        }

        public override void OnPickUp()
        {
            base.OnPickUp();
        }

        /// <summary>
        /// Runs on the clone; with gravity zeroed, the body moves only by the velocity and torque
        /// given here, starting 0.3 units from the unit in the input direction.
        /// </summary>
        void _OnConsumeBtnDown()
        {
            _start = true;
            Detection.SetActive(false);
            gameObject.SetActive(true);
            Sim2D.gravityScale = 0;
            Sim2D.isKinematic = false;
            Vector2 dir = new Vector2(InputMgr.shared.Horizontal, InputMgr.shared.Vertical);
            transform.position = Mgr.UC.gameObject.transform.position + ((Vector3)dir.normalized * 0.3f);
            Anim.transform.position = transform.position + new Vector3(0, Height, 0);
            // dir.normalized.magnitude is 1 for any nonzero input and 0 for none, so the torque is
            // either 0.5 or nothing.
            Sim2D.AddTorque(0.5f * dir.normalized.magnitude);
            Sim2D.velocity = dir * Speed;

            // The first bounce lasts half the input magnitude, so full input (magnitude 1) gives
            // 0.5 and a smaller push gives a shorter first bounce.
            _ease.StartEasing(0.5f * dir.magnitude, et);

            CoroutineUtil.shared.StartCoroutine(AfterConsume());
            UnitMgr.shared.FakePlayers.Add(Anim);
        }

        public override bool OnConsumeBtnDown()
        {
            base.OnConsumeBtnDown();
            // The throw happens on a clone, driven through CoroutineUtil's shared runner rather
            // than this object.
            CoroutineUtil.shared.StartCoroutine(_Inst());
            
            return false;
        }

        public override bool OnConsumeBtnUp()
        {
            return false;
        }

        IEnumerator _Inst()
        {
            var go = GameObject.Instantiate(gameObject);
            // Mgr is set on the clone before it is launched, because _OnConsumeBtnDown reads
            // Mgr.UC.
            go.GetComponent<MeatBomb>().Mgr = Mgr;
            go.SetActive(true);
            yield return null;

            // 此处不知道为什么不调用一次 yield return null会有问题
            yield return null;
            // By the time this runs, two frames have passed since activation, so the clone's Start
            // has registered its ease handlers.
            go.GetComponent<MeatBomb>()._OnConsumeBtnDown();
        }

        IEnumerator AfterConsume()
        {
            // The wait ends once the body sleeps or its speed drops to 0.1 or below.
            while (!Sim2D.IsSleeping() && Sim2D.velocity.magnitude > 0.1f)
            {
                yield return null;
            }

            // Physics stops moving the body before the behavior tree takes over.
            Sim2D.isKinematic = true;
            GetComponent<BehaviorDesigner.Runtime.BehaviorTree>().enabled = true;
        }

        private void OnDestroy()
        {
            // Pairs with the Add in _OnConsumeBtnDown so the FakePlayers list does not keep this
            // Anim.
            UnitMgr.shared.FakePlayers.Remove(Anim);
        }
    }
}
