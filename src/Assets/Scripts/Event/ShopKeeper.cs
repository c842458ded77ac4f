/*
 * Plays a shopkeeper's Spine reactions when a collider on a chosen layer enters or leaves its
 * trigger, and registers it as a minimap mark in its parent Area. Entering plays a start clip and
 * starts a coroutine that plays a loop clip at random intervals while playerStay holds. Leaving
 * stops that coroutine, plays a stop clip and queues a looping idle clip. All clips go on track 1.
 */
using Spine.Unity;
using UnityEngine;

namespace LordeTo {

public class ShopKeeper : MonoBehaviour, IMapMark {
    [SerializeField]
    private SkeletonAnimation           spine;
    [SerializeField]
    private string                      startAnim;
    [SerializeField]
    private string                      stopAnim;
    [SerializeField]
    private string                      loopAnim;
    [SerializeField]
    private string                      idleAnim;

    [SerializeField]
    private LayerMask                   Mask;
    [SerializeField]
    private Sprite                      icon;
    
    public Sprite                       Icon => icon;
    public bool                         Available => true;
    public bool                         ShowAlways => false;

    private bool                        playerStay = false;
    /// <summary>
    /// Kept so that re-entering can stop the previous loop coroutine before starting another, so
    /// only one runs at a time.
    /// </summary>
    private Coroutine                   loopRoutine = null;

    void Start() {
        MiniMap.AddMark(this, GetComponentInParent<Area>());
    }

    System.Collections.IEnumerator CoPlayLoopAnim() {
        while (playerStay) {
            // Waits between 2 and 5 seconds before each extra clip.
            var rndDelay = Random.Range(2.0f, 5.0f);
            yield return new WaitForSeconds(rndDelay);

            spine.AnimationState.SetAnimation(1, loopAnim, false);
        }
    }

    private bool InLayer(Collider2D other)
    {
        // Shift binds tighter than &, so for layer 8 this tests bit 256 of the mask.
        return (1 << other.gameObject.layer & Mask) != 0;
    }

    private void OnTriggerEnter2D(Collider2D collision) {
        if (!InLayer(collision)) {
            return;
        }

        playerStay = true;
        spine.AnimationState.SetAnimation(1, startAnim, false);
        if (loopRoutine != null)
            StopCoroutine(loopRoutine);
        loopRoutine = StartCoroutine(CoPlayLoopAnim());
    }

    private void OnTriggerStay2D(Collider2D collision) {
        if (!InLayer(collision)) {
            return;
        }

        playerStay = true;
    }

    void OnTriggerExit2D(Collider2D collision) {
        if (!InLayer(collision)) {
            return;
        }

        playerStay = false;
        if (loopRoutine != null)
            StopCoroutine(loopRoutine);
        spine.AnimationState.SetAnimation(1, stopAnim, false);
        spine.AnimationState.AddAnimation(1, idleAnim, true, 1.0f);
    }
}

}
