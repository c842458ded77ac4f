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
        if ((!enableHorizontal || horizontal != null) && (!enableVertical || vertical != null))
        {
            Vector2 current = focusPosition;
            Vector2 vector = idle.localPosition;
            Vector2 vector2 = Input.mousePosition;
            if (mousePosition != vector2)
            {
                mousePosition = vector2;
                if (idleTweenId.HasValue)
                {
                    LeanTween.cancel(idleTweenId.Value);
                    idleTweenId = null;
                }
                vector = vector2;
                idle.localPosition = vector;
                nextIdleTime = Time.time + 3f;
            }
            if (enableHorizontal)
            {
                current.x = MoveX(vector.x);
            }
            if (enableVertical)
            {
                current.y = MoveY(vector.y);
            }
            if (nextIdleTime < Time.time && !idleTweenId.HasValue)
            {
                nextIdleTime += IdleTween() + 1f;
            }
        }
    }

    private float MoveX(float x)
    {
        x = Mathf.Clamp(x, 0f, Screen.width);
        float num = Mathf.Lerp(0f, 1f, x / (float)Screen.width);
        float num2 = (horizontal.TrackTime - horizontal.AnimationStart) / horizontal.Animation.Duration;
        num2 = Mathf.Lerp(num2, num, Time.deltaTime);
        horizontal.TrackTime = Mathf.Lerp(horizontal.AnimationStart, horizontal.AnimationEnd, num2);
        return num2;
    }

    private float MoveY(float y)
    {
        y = Mathf.Clamp(y, 0f, Screen.height);
        float num = Mathf.Lerp(1f, 0f, y / (float)Screen.height);
        float num2 = (vertical.TrackTime - vertical.AnimationStart) / vertical.Animation.Duration;
        num2 = Mathf.Lerp(num2, num, Time.deltaTime);
        vertical.TrackTime = Mathf.Lerp(vertical.AnimationStart, vertical.AnimationEnd, num2);
        return num2;
    }

    private float IdleTween()
    {
        float num = Random.Range(1.5f, 3.5f);
        Vector2 insideUnitCircle = Random.insideUnitCircle;
        insideUnitCircle.x = Mathf.Clamp01(insideUnitCircle.x);
        insideUnitCircle.y = Mathf.Clamp01(insideUnitCircle.y);
        insideUnitCircle = Camera.main.ViewportToScreenPoint(insideUnitCircle);
        LTDescr lTDescr = LeanTween.moveLocal(idle.gameObject, insideUnitCircle, num);
        lTDescr.setOnComplete(delegate
        {
            idleTweenId = null;
        });
        lTDescr.setEaseInOutSine();
        idleTweenId = lTDescr.id;
        return num;
    }
}
