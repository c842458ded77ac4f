/*
 * Plays an entrance's arrival sequence. CoEnter waits for the loading fade to end, then plays the
 * close clip. When that clip completes, a door clip plays on a separate sfx skeleton, and its
 * "boom" event starts the player's roll into the room. In the same frame as the close clip,
 * CoEnter posts the fall sound, schedules a crack object and moves the player to playerPos with
 * the camera following. SilentEntrance instead runs the player in along a fixed offset.
 */
using Spine;
using AnimationState = Spine.AnimationState;
using Spine.Unity;
using SeldaVan;
using UnityEngine;

namespace LordeTo {

[RequireComponent(typeof(SkeletonAnimation))]
public class SceneEntrance : MonoBehaviour {
    [SerializeField]
    private string      standbyAnimName;
    [SerializeField]
    private string      closeAnimName = "back";
    [SerializeField]
    private string      doorAnimName;
    [SerializeField]
    private SkeletonAnimation sfx;
    [SerializeField]
    private GameObject  crack;
    [SerializeField]
    private Transform   playerPos;
    [SerializeField]
    private Vector2     direction = Vector2.left;
    [SerializeField]
    private float       playerRollDelay = 0.5f;

    private SkeletonAnimation   spineAnim;

    void Awake() {
        spineAnim = GetComponent<SkeletonAnimation>();

        var renderer = GetComponent<Renderer>();
        if (renderer) {
            renderer.sortingLayerName = "Default";
        }
    }

    public System.Collections.IEnumerator CoEnter(Room room) {
        // Loops only to wait out a fade one frame at a time. The break below ends it after one
        // pass, and a destroyed skeleton ends it without playing anything.
        while (spineAnim) {
            if (LoadingImageEffect.active &&
                LoadingImageEffect.active.IsFading)
            {
                yield return null;
                continue;
            }

            spineAnim.AnimationState.SetAnimation(
                0,
                closeAnimName,
                false
            ).Complete += (entry) => {
                var trackCloseDoor = sfx.AnimationState.SetAnimation(
                    0,
                    doorAnimName,
                    false
                );
                // Only an event named boom starts the roll-out, which begins after playerRollDelay
                // seconds.
                trackCloseDoor.Event += (dummy, e) => {
                    if (e.Data.Name.Equals("boom")) {
                        StartCoroutine(CoPlayerRollOut(room));
                    }
                };
                trackCloseDoor.Complete += (e) => {
                    // The sfx object is hidden once the door clip finishes, while the entrance
                    // itself returns to its standby clip without looping.
                    sfx.gameObject.SetActive(false);
                };

                spineAnim.AnimationState.SetAnimation(0, standbyAnimName, false);
            };
            AkSoundEngine.PostEvent("Play_IN_ElevatorFall", gameObject);
            StartCoroutine(CoShowCrack());

            var player = InitTest.Player.GetComponent<UnitController>();
            if (player) {
                player.ApplyPendingProperties();
            }
            InitTest.Player.transform.position = playerPos.position;
            room.EnableCameraFollower(InitTest.Player);

            break;
        }
    }

    System.Collections.IEnumerator CoShowCrack() {
        if (!crack) {
            yield break;
        }

        // The crack appears 0.168 seconds after the sequence starts, if one is assigned.
        yield return new WaitForSeconds(0.168f);

        crack.SetActive(true);
    }

    System.Collections.IEnumerator CoPlayerRollOut(Room room) {
        yield return new WaitForSeconds(playerRollDelay);

        room.PlayerRunIn("roll", playerPos.position, direction);
    }
}

public class SilentEntrance : MonoBehaviour {
    [SerializeField]
    private Vector2     target = Vector2.one;

    void OnDrawGizmosSelected() {
        Gizmos.DrawWireSphere(transform.position, 0.1f);
        Gizmos.DrawWireSphere(transform.position + (Vector3)target, 0.1f);
        Gizmos.DrawLine(transform.position, transform.position + (Vector3)target);
    }

    public void Enter(Room room) {
        CameraFollower.active.enabled = true;

        // Speed is half the offset length, so a target of (1, 1) gives about 0.71.
        var speed = target.magnitude * 0.5f;
        room.PlayerRunIn("run", transform.position, target, speed);
    }
}

}
