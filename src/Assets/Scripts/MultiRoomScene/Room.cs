/*
 * Base for dungeon areas: tracks the single current Area, eases the camera size toward the current
 * area's CameraSize, and fades each area's fog material. Player trigger contacts call Enter, which
 * runs the old area's OnAreaExit, makes this area current and stores OnAreaEnter's result in
 * Visited.
 */
using System.Collections.Generic;
using System.Linq;
using Mivador;
using SeldaVan;
using Pathfinding;
using UnityEngine;
using UnityEngine.Events;

namespace LordeTo
{
    public abstract class Area : MonoBehaviour
    {
        /// <summary>
        /// Areas next to this one.
        /// </summary>
        public Area[] Neighbors;
        /// <summary>
        /// Orthographic size eased toward while this area is current and no other script has camera
        /// control.
        /// </summary>
        public float CameraSize = 3f;

        public List<Ray> OpenDoors = new List<Ray>();

        public Material WarFogMaterial { get; private set; }
        public static Area Current { get; protected set; }
        public bool Special { get; set; }
        public bool Visited { get; set; }

        public bool CustomCameraControl { get; set; }

        public virtual IEnumerable<SeldaVan.UnitController> Units => Enumerable.Empty<SeldaVan.UnitController>();

        public IEnumerable<SpriteRenderer> Renderers { get; private set; }
        private float fog = 0f;

        protected virtual void Awake()
        {
            // Each area gets its own fog material, so fog strength is set per area.
            WarFogMaterial = new Material(Shader.Find("Unlit/FoWMark"));
        }

        protected abstract bool OnAreaEnter(GameObject player);
        protected abstract void OnAreaExit();

        private void Update()
        {
            if(!Camera.main)
                return;
            
            if (Current == this && !CustomCameraControl && 
                !Mathf.Approximately(Camera.main.orthographicSize, CameraSize))
            {
                // Eases by Time.deltaTime times 5 of the remaining gap each frame; e.g. size 2 to
                // 3 at 0.02 s moves to 2.1.
                Camera.main.orthographicSize
                    = Mathf.Lerp(Camera.main.orthographicSize, CameraSize, Time.deltaTime * 5);
            }

            if (!WarFogEffect.active)
            {
                return;
            }


            if (Current == this)
            {
                // The current area clears its fog at rate 10; others fade toward the visited or
                // unvisited strength at rate 5.
                fog = Mathf.Lerp(fog, 0, Time.deltaTime * 10f);
            }
            else
            {
                float strength = Visited ? WarFogEffect.active.visitedStrength : WarFogEffect.active.unvisitedStrength;
                fog = Mathf.Lerp(fog, strength, Time.deltaTime * 5f);
            }
            WarFogMaterial.SetFloat("_Strength", fog);
        }

        /// <summary>
        /// Frame of the last Enter on this area; trigger entries in that same frame are ignored.
        /// </summary>
        private int frameIdx;

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (frameIdx == Time.frameCount)
            {
                return;
            }

            // Any object on the PlayerUnit layer can enter; the stay callback also needs the
            // Player tag.
            if (other.gameObject.layer != LayerMask.NameToLayer("PlayerUnit"))
            {
                return;
            }
            Enter(other.gameObject);
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            if (other.gameObject == null)
            {
                return;
            }

            if (other.gameObject.layer == LayerMask.NameToLayer("PlayerUnit") && other.gameObject.tag == "Player")
            {
                OnAreaStayPlayer(other.gameObject);
            }
        }

        protected void Enter(GameObject player)
        {
            if (Current == this)
            {
                return;
            }

            // The old area is told it was exited before Current changes.
            if (Current)
            {
                Current.OnAreaExit();
            }
            Current = this;
            frameIdx = Time.frameCount;
            // Current is set before OnAreaEnter, so subclasses see themselves as current; the
            // return value becomes Visited.
            Visited = OnAreaEnter(player);
        }

        protected virtual void OnAreaStayPlayer(GameObject player) { }

        public virtual Vector2 GetSpawnPosition()
        {
            return transform.position;
        }

        public virtual void ForceOpenDoors() { }
    }
}
