/*
 * Draws a fading trail behind a followed transform and turns that trail into a particle emitter
 * shape and a 2D collider. Init must run first: it records the follower's start point in this
 * object's local space, creates the mesh and schedules destruction after 5 seconds. While an owner
 * is set, Update appends each new local point to the LineRenderer and calls Bake, which copies the
 * line into the shared mesh for the particle shape and the PolygonCollider2D. Stop detaches the
 * owner and can shorten the remaining life, and ScheduleDestroy fades the line before destroying
 * the object.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace NorviLor
{
    [RequireComponent(typeof(LineRenderer))]
    public class TrailParticle : MonoBehaviour
    {
        [SerializeField]
        private ParticleSystem paricle;

        Mesh mesh;
        Transform owner;
        LineRenderer line;
        List<Vector3> positions;

        /// <summary>
        /// Moves this object onto the follower first, so the first stored local point is at the
        /// origin. Must be called before Update or Bake run, since it creates the list, the line
        /// reference and the mesh.
        /// </summary>
        public void Init(Transform follower)
        {
            transform.position = follower.position;
            positions = new List<Vector3>();
            positions.Add(transform.InverseTransformPoint(follower.position));
            owner = follower;

            line = GetComponent<LineRenderer>();
            mesh = new Mesh();
            // The mesh is rebuilt on every bake, so it is marked dynamic for frequent updates.
            mesh.MarkDynamic();

            float life = 5;
            autoDestroyId = ScheduleDestroy(life);
            autoDestroyTime = Time.time + life;
        }

        public void Stop()
        {
            // Shortens the lifetime only when that brings destruction forward. For example, with 5
            // seconds scheduled at time 10 (autoDestroyTime 15), Stop at time 12 gives 13.5 < 15,
            // so the tween is cancelled and rescheduled. Stop at time 14 gives 15.5, so the
            // original schedule stays.
            const float stopLife = 1.5f;
            var destroy = stopLife + Time.time;
            if (destroy < autoDestroyTime)
            {
                LeanTween.cancel(autoDestroyId);
                ScheduleDestroy(stopLife);
            }
            owner = null;
        }

        /// <summary>
        /// Clears the shared mesh before baking the line into it. The particle shape and the
        /// collider paths then both follow the current trail.
        /// </summary>
        public void Bake()
        {
            mesh.Clear();
            line.BakeMesh(mesh, false);
            var shape = paricle.shape;
            shape.mesh = mesh;
            paricle.Play();

            UpdatePolygonCollider();
        }

        int autoDestroyId;
        float autoDestroyTime;

        /// <summary>
        /// The tween starts after the delay and runs from 1 to 0 over one second. Its start stops
        /// particle emission and its completion destroys the object. The returned id lets Stop
        /// cancel it.
        /// </summary>
        private int ScheduleDestroy(float delay)
        {
            var tween = LeanTween.value(1, 0, 1);
            tween.setOnUpdate((float val) => 
            {
                if (val > 1)
                {
                    return;
                }
                var color = line.startColor;
                // Alpha is multiplied by val on every update instead of being set to it, so the
                // fade compounds from frame to frame.
                color.a *= val;
                line.startColor = color;

                color = line.endColor;
                color.a *= val;
                line.endColor = color;
            });
            tween.setDelay(delay);
            tween.setOnStart(() => 
            {
                paricle.Stop();
            });
            tween.setOnComplete(() =>
            {
                Destroy(gameObject);
            });

            return tween.id;
        }

        /// <summary>
        /// Adds one collider path per mesh triangle. For example, 12 triangle indices give 4
        /// three-point paths. The method needs a PolygonCollider2D on this object.
        /// </summary>
        void UpdatePolygonCollider()
        {
            var poly = GetComponent<PolygonCollider2D>();
            var pathCount = mesh.triangles.Length / 3;
            poly.pathCount = pathCount;
            for (int i = 0; i < pathCount; i++)
            {
                var vertics = new Vector2[] 
                {
                    mesh.vertices[mesh.triangles[i * 3 + 0]],
                    mesh.vertices[mesh.triangles[i * 3 + 1]],
                    mesh.vertices[mesh.triangles[i * 3 + 2]]
                };
                poly.SetPath(i, vertics);
            }
        }

        private void Update()
        {
            if (owner)
            {
                var pos = transform.InverseTransformPoint(owner.position);
                // Skips frames where the follower has not moved measurably, so duplicate points
                // are not added and no rebake happens.
                if (positions.Count > 0 && Vector3.SqrMagnitude(positions.Last() - pos) < Mathf.Epsilon)
                {
                    return;
                }
                positions.Add(pos);
                line.positionCount = positions.Count;
                line.SetPositions(positions.ToArray());
                Bake();
            }
        }

        private void OnDestroy()
        {
            // The mesh is created in Init and owned by this component, so it is destroyed along
            // with it.
            if (mesh)
            {
                Destroy(mesh);
            }
        }
    }

}
