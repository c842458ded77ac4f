/*
 * Replays the SkeletonAnimation's starting animation once, at random intervals, while the
 * component stays enabled.
 */
using Spine;
using AnimationState = Spine.AnimationState;
using Spine.Unity;
using UnityEngine;

namespace LordeTo {

[RequireComponent(typeof(SkeletonAnimation))]
public class RandomLoopAnimation : MonoBehaviour {
    [SerializeField]
    private float delay = 2.0f;

    private SkeletonAnimation     spine;
    private string                animName;

    void OnEnable() {
        if (!spine) {
            spine = GetComponent<SkeletonAnimation>();
            // Looping is turned off so each replay plays once, and the clip name is captured only
            // on the first enable.
            spine.loop = false;

            animName = spine.AnimationName;
        }

        if (!string.IsNullOrEmpty(animName)) {
            StartCoroutine(CoPlay());
        }
    }

    System.Collections.IEnumerator CoPlay() {
        while (enabled) {
            var rndDelay = Random.Range(delay, delay + 1.0f);
            yield return new WaitForSeconds(rndDelay);

            var track = spine.AnimationState.SetAnimation(0, animName, false);
            // Waits for the clip's length so the next random gap counts from the end of the clip.
            yield return new WaitForSeconds(track.Animation.Duration);
        }
    }
}

}
