/*
 * Throws a blob along a randomized arc from where it spawns, then either lets it sink or hands it
 * to a behavior tree to detonate. Start may first rescale it from the shared bomb modifier. It
 * then tweens the blob along a spline with a random end and peak, turning the Anim child to face
 * its motion on each update. When the tween completes, OnGrounded fires and AfterConsume runs.
 * Explode, which is public, writes a delay into the tree and enables it, and the exploded flag
 * keeps the timed path from calling it again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NorviLor;
using UnityEngine;
using UnityEngine.Events;
using Mivador;
using SCB;
using LordeTo;
using UnitSpawn;
using UnityEngine.Assertions;

namespace SeldaVan
{
    public class FireBlob : MonoBehaviour, IThrowItem
    {
        public GameObject Anim;
        public UnityEvent OnGrounded;
        public ScaleConfigEvent OnScaleConfig;

        public UnitController Thrower { get; set; }
        public Vector3 ThrowItemDirection { get; set; }
        public IItem TheItem { get; set; }
        public UnitController UC { get; set; }
        public Vector3 UnitDirection { get; set; }

        bool exploded = false;
        Vector3 lastPosition;

        void Start()
        {
            // Only a modifier above 1 rescales, and ReleaseBomb runs before the value is read; X
            // and Y get the same scale while Z stays 1, so 1.5 gives (1.5, 1.5, 1).
            if (BombExtraProperties.radiusModifier > 1)
            {
                BombExtraProperties.ReleaseBomb();
                float scale = BombExtraProperties.radiusModifier;
                OnScaleConfig.Invoke(new Vector3(scale, scale, 1));
            }

            var start = transform.position;
            var end = start + UnitDirection * UnityEngine.Random.Range(1.8f, 2.2f);
            var middle = ((start + end) * 0.5f) + Vector3.up * UnityEngine.Random.Range(0.7f, 1.3f);
            var time = UnityEngine.Random.Range(0.7f, 1f);
            // Start and end are doubled because LeanTween's spline treats the first and last
            // points as control points, so the path still passes through start and end.
            var ltd = LeanTween.moveSpline(gameObject, new Vector3[] { start, start, middle, end, end }, time);
            lastPosition = start;
            ltd.setOnUpdate((float val) =>
            {
                // Only the XY step since the last update is used, so the Anim tilt follows the
                // arc's direction in the 2D plane.
                var delta = (Vector2)(transform.position - lastPosition);
                var rot = Quaternion.FromToRotation(Vector3.up, delta);
                Anim.transform.localRotation = rot;
                lastPosition = transform.position;
            });
            ltd.setOnComplete(() =>
            {
                OnGrounded.Invoke();
                StartCoroutine(AfterConsume());
            });
            ltd.setEaseOutQuad();
        }

        IEnumerator AfterConsume()
        {
            // If Sink reports true for the landing spot with 0.03, the blob is destroyed without
            // exploding.
            if (ProgrammableObstacleWater.Sink(transform.position, 0.03f))
            {
                Destroy(gameObject);
            }
            else
            {
                yield return new WaitForSeconds(0.25f);
                if (!exploded)
                    Explode(0);
            }
        }

        public void Explode(float delay)
        {
            exploded = true;
            // After the object is destroyed, Unity's overloaded bool check makes this false and
            // the behavior tree is left alone.
            if (!this)
                return;

            var bt = GetComponent<BehaviorDesigner.Runtime.BehaviorTree>();
            // The tree's "wait" variable receives the delay when it exists, so the call from
            // AfterConsume with 0 asks for no extra wait.
            var dt = bt.GetVariable("wait");
            if(dt != null)
            {
                dt.SetValue(delay);
            }
            bt.enabled = true;
        }
    }
}
