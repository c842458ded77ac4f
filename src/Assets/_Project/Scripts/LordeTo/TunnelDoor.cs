/*
 * Spine-animated door whose BoxCollider2D is also its lock state: Locked means the collider is
 * enabled. Configure picks the category number that fills {0} in the animation-name formats. Open
 * plays the open animation and drops the collider on completion, or after 0.5 s at the latest;
 * Close plays the close animation and enables the collider at once. Each collider change moves the
 * renderer between sorting layers and asks AstarPath to update the graph over the door one frame
 * later.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using Mivador;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;

namespace LordeTo
{
    public class TunnelDoor : MonoBehaviour
    {
        private BoxCollider2D  collider;
        private MeshRenderer   renderer;
        private SkeletonAnimation spine;

        private float timeScale = 1f;
        private TunnelDoor.Category category;
        private string waitAnimName;
        /// <summary>
        /// Formatted with the category number, e.g. Simple (2) gives "door02_wait".
        /// </summary>
        [SerializeField] private string WaitAnim      = "door0{0}_wait";
        [SerializeField] private string OpenAnim;
        [SerializeField] private string CloseAnim;
        [SerializeField] private float runPastDistance = 0.2f;
        [SerializeField] private UnityEvent ExtraCloseFx;
        public bool DoorAlwaysOpen;
        public enum Category
        {
            Ancient = 1,
            Simple = 2,
        }

        public bool Locked { get { return collider.enabled; } }

        private void Awake()
        {
            collider = GetComponentInChildren<BoxCollider2D>();
            renderer = GetComponentInChildren<MeshRenderer>();
            spine = GetComponentInChildren<SkeletonAnimation>();
            // Every door starts open (unlocked).
            EnableCollider(false);
        }

        private void Start()
        {
            // The wait animation is applied only if Configure ran before Start, as it does when
            // RoomExit configures the door right after instantiating it.
            if(!string.IsNullOrEmpty(waitAnimName))
            {
                spine.AnimationName = waitAnimName;
            }
        }

        /// <summary>
        /// With an empty WaitAnim the category is not stored either, so Open and Close format their
        /// names with category 0.
        /// </summary>
        public void Configure(TunnelDoor.Category cat)
        {
            if(!string.IsNullOrEmpty(WaitAnim))
            {
                category = cat;
                waitAnimName = string.Format(WaitAnim, (int)cat);
            }
        }

        public Vector3 GetPlayerRunPastPos(Vector3 direction)
        {
            // direction is not normalised, so its length scales the distance.
            return transform.position + direction * runPastDistance;
        }

        IEnumerator ForceDisableCollider(float duration)
        {
            yield return new WaitForSeconds(duration);
            EnableCollider(false);
        }

        public void Open()
        {
            // Opening an unlocked door does nothing.
            if(!Locked) return;

            var name = string.Format(OpenAnim, (int) category);
            var entry = spine.AnimationState.SetAnimation(0, name, false);
            entry.TimeScale = timeScale;
            entry.Complete += delegate(TrackEntry completed)
            {
                EnableCollider(false);
                ExtraCloseFx.Invoke();
                AkSoundEngine.PostEvent("Play_IN_Door_Open", gameObject);
            };
            // The timer drops the collider even if the completion callback never fires.
            CoroutineUtil.shared.StartCoroutine(ForceDisableCollider(0.5f));
        }

        public void Close()
        {
            if(DoorAlwaysOpen) return;
            // A door that is always open, or already locked, is left as it is.
            if(Locked) return;

            var name = string.Format(CloseAnim, (int) category);
            var entry = spine.AnimationState.SetAnimation(0, name, false);
            entry.TimeScale = timeScale;
            EnableCollider(true);
        }

        private void EnableCollider(bool enable)
        {
            // Unity's overloaded null check skips doors whose object was already destroyed, e.g.
            // when a delayed callback fires late. A locked door sorts on Default and an open one
            // on Foreground.
            if(this == null || gameObject == null) return;
            if(collider != null)
            {
                collider.enabled = enable;
                StartCoroutine(CoRefreshGraph());
            }
            if(renderer != null)
            {
                renderer.sortingLayerName = enable ? "Default" : "Foreground";
            }
        }

        IEnumerator CoRefreshGraph()
        {
            // The bounds are taken before the one-frame wait; the graph is updated over that area
            // on the next frame.
            var b = new Bounds(transform.position + (Vector3)collider.offset, collider.size);
            // The door may not be fully closed or opened
            yield return null;
            if(AstarPath.active) AstarPath.active.UpdateGraphs(b);
        }
    }
}
