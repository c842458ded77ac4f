/*
 * Makes a Spine skeleton look toward the mouse by scrubbing paused animations: horizontal on track
 * 1 and vertical on track 2, with their time set from a screen position instead of playback. Start
 * waits for the AnimationState, then sets each enabled animation with a time scale of 0.
 * LateUpdate follows the cursor while it moves. Three seconds after the cursor stops, the idle
 * transform is tweened to random screen points, and its position drives the look instead.
 */
using System.Collections;
using Spine;
using Spine.Unity;
using UnityEngine;

[RequireComponent(typeof(SkeletonAnimation))]
public class SpineMouseController : MonoBehaviour
{
    [SerializeField]
    private string horizontalAnim;

    [SerializeField]
    private string verticalAnim;

    [SerializeField]
    private bool enableHorizontal;

    [SerializeField]
    private bool enableVertical;

    private SkeletonAnimation spine;

    private TrackEntry horizontal;

    private TrackEntry vertical;

    private Vector2 focusPosition;

    private Vector2 mousePosition;

    /// <summary>
    /// Id of the running idle tween, or null when none runs; it is cleared when the cursor moves or
    /// the tween completes.
    /// </summary>
    private int? idleTweenId;

    private float nextIdleTime;

    [SerializeField]
    private Transform idle;

    private IEnumerator Start()
    {
        spine = GetComponent<SkeletonAnimation>();
        while (spine.AnimationState == null)
        {
            yield return null;
        }
        if (enableHorizontal)
        {
            horizontal = spine.AnimationState.SetAnimation(1, horizontalAnim, loop: false);
            horizontal.TimeScale = 0f;
        }
        if (enableVertical)
        {
            vertical = spine.AnimationState.SetAnimation(2, verticalAnim, loop: false);
            vertical.TimeScale = 0f;
        }
    }

    private void LateUpdate()
    {
        // Waits until Start has created every enabled track.
        if ((!enableHorizontal || horizontal != null) && (!enableVertical || vertical != null))
        {
            Vector2 current = focusPosition;
            Vector2 lookPos = idle.localPosition;
            Vector2 cursor = Input.mousePosition;
            if (mousePosition != cursor)
            {
                mousePosition = cursor;
                if (idleTweenId.HasValue)
                {
                    LeanTween.cancel(idleTweenId.Value);
                    idleTweenId = null;
                }
                lookPos = cursor;
                idle.localPosition = lookPos;
                nextIdleTime = Time.time + 3f;
            }
            if (enableHorizontal)
            {
                current.x = MoveX(lookPos.x);
            }
            if (enableVertical)
            {
                current.y = MoveY(lookPos.y);
            }
            // Example: an idle tween of 2 seconds schedules the next check 3 seconds later, one
            // second after the tween ends.
            if (nextIdleTime < Time.time && !idleTweenId.HasValue)
            {
                nextIdleTime += IdleTween() + 1f;
            }
        }
    }

    private float MoveX(float x)
    {
        x = Mathf.Clamp(x, 0f, Screen.width);
        // The target is the cursor's fraction across the screen. Example: x 480 on a screen 1920
        // wide gives 0.25.
        float target = Mathf.Lerp(0f, 1f, x / (float)Screen.width);
        float progress = (horizontal.TrackTime - horizontal.AnimationStart) / horizontal.Animation.Duration;
        // Moving only a deltaTime fraction toward the target each frame eases the look. Example:
        // progress 0 and target 0.25 at 60 fps gives about 0.004.
        progress = Mathf.Lerp(progress, target, Time.deltaTime);
        horizontal.TrackTime = Mathf.Lerp(horizontal.AnimationStart, horizontal.AnimationEnd, progress);
        return progress;
    }

    private float MoveY(float y)
    {
        y = Mathf.Clamp(y, 0f, Screen.height);
        // Inverted so that the bottom of the screen maps to the end of the animation.
        float target = Mathf.Lerp(1f, 0f, y / (float)Screen.height);
        float progress = (vertical.TrackTime - vertical.AnimationStart) / vertical.Animation.Duration;
        progress = Mathf.Lerp(progress, target, Time.deltaTime);
        vertical.TrackTime = Mathf.Lerp(vertical.AnimationStart, vertical.AnimationEnd, progress);
        return progress;
    }

    private float IdleTween()
    {
        float duration = Random.Range(1.5f, 3.5f);
        Vector2 insideUnitCircle = Random.insideUnitCircle;
        // Clamping keeps only non-negative coordinates, so targets stay inside the viewport, with
        // points on the left and bottom edges more likely.
        insideUnitCircle.x = Mathf.Clamp01(insideUnitCircle.x);
        insideUnitCircle.y = Mathf.Clamp01(insideUnitCircle.y);
        insideUnitCircle = Camera.main.ViewportToScreenPoint(insideUnitCircle);
        LTDescr lTDescr = LeanTween.moveLocal(idle.gameObject, insideUnitCircle, duration);
        lTDescr.setOnComplete(delegate
        {
            idleTweenId = null;
        });
        lTDescr.setEaseInOutSine();
        idleTweenId = lTDescr.id;
        return duration;
    }
}
