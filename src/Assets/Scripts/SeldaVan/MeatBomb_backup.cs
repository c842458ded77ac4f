/*
 * Throwable item that, on consume, places itself at the unit and launches a child Rigidbody2D in
 * the input direction. Update keeps a shadow under the body on a fixed ground line, following the
 * body's X at GroundPositionY. AfterConsume waits for the body to sleep, then makes it kinematic,
 * destroys Ground2D and enables the behavior tree.
 */
using System.Collections;
using System.Collections.Generic;
using Mivador;
using SCB;
using SCBInput;
using NorviLor;
using UnityEngine;

namespace SeldaVan
{
    public class MeatBomb_backup : ItemBase
    {
        public float Speed = 2f;
        public float GroundPositionY;
        public GameObject Detection;
        public GameObject Shadow;
        public GameObject Anim;
        public GameObject Ground2D;

        SCBEase _ease = new SCBEase();

        private Rigidbody2D _rb2d;

        void Start()
        {
            // The first Rigidbody2D on this object or its children is the body that Update and the
            // throw drive.
            _rb2d = GetComponentInChildren<Rigidbody2D>();
        }

        void Update()
        {
            var pos = Shadow.transform.position;
            pos.x = _rb2d.transform.position.x;
            pos.y = GroundPositionY;
            Shadow.transform.position = pos;
        }

        public override void OnPickUp()
        {
            base.OnPickUp();
        }

        public override bool OnConsumeBtnDown()
        {
            base.OnConsumeBtnDown();
            Detection.SetActive(false);
            transform.position = Mgr.UC.gameObject.transform.position;
            Anim.transform.position = transform.position + new Vector3(0, 0.4f, 0);
            // The ground line is set to the throw height, so the shadow starts under the unit and
            // keeps that Y.
            GroundPositionY = transform.position.y;
            Ground2D.transform.position = transform.position;
            // Calling Update directly snaps the shadow into place before the object is shown.
            Update();
            gameObject.SetActive(true);
            Ground2D.SetActive(true);
            _rb2d.isKinematic = false;
            Vector2 dir = new Vector2(InputMgr.shared.Horizontal, InputMgr.shared.Vertical);
            // Launch speed is Speed plus 2.5 (4.5 with the default 2), scaled by the raw input
            // vector.
            _rb2d.velocity = dir * (Speed + 2.5f);

            CoroutineUtil.shared.StartCoroutine(AfterConsume());

            

            return true;
        }

        IEnumerator AfterConsume()
        {
            while (!_rb2d.IsSleeping())
            {
                yield return null;
            }

            _rb2d.isKinematic = true;
            Destroy(Ground2D);
            GetComponent<BehaviorDesigner.Runtime.BehaviorTree>().enabled = true;
        }

    }
}
