// The player prefab's slow-motion effects: the duel's zoom and the bounced bullet's ball. Each slows the game
// and zooms in while its animation plays; the clip's last frame calls OnAnimationFinish. And the animation
// clips of the game's animators, with their events, and the fades of its panels.
using SeldaVan;
using UnityEngine;

public static partial class Scenes
{
    static void SlowMotionEffects(GameObject player, PlayerDuelSystem duel)
    {
        var clip = Clip("OnAnimationFinish");
        var zoom = UI("DuelEffect", player, typeof(Animator), typeof(PlayerDuelEffect));
        zoom.GetComponent<Animator>().AddState("zoom", clip);
        zoom.GetComponent<PlayerDuelEffect>().TimeScale = 0.2f;
        zoom.GetComponent<PlayerDuelEffect>().CameraSize = 2.5f;
        zoom.SetActive(false);
        duel.EffectObject = zoom;
        var ball = UI("BounceBall", player, typeof(Animator), typeof(PlayerBounceBulletEffect));
        ball.GetComponent<Animator>().AddState("bounce", clip);
        ball.GetComponent<PlayerBounceBulletEffect>().TimeScale = 0.2f;
        ball.GetComponent<PlayerBounceBulletEffect>().CameraSize = 2.5f;
        ball.SetActive(false);
    }

    /// <summary>An animation clip whose first frame calls function(atStart), if given, and whose last frame calls function(atEnd).</summary>
    static AnimationClip Clip(string function, string atStart = null, string atEnd = null)
    {
        var clip = new AnimationClip();
        if (atStart != null) clip.AddEvent(new AnimationEvent { functionName = function, stringParameter = atStart });
        clip.AddEvent(new AnimationEvent { functionName = function, stringParameter = atEnd, time = AnimationClip.PlaceholderLength });
        return clip;
    }

    /// <summary>The object's FadeIn and FadeOut, each entered by its trigger, whose clips fade its canvas group (clear until then) in
    /// or out and, at their end, send the function, if any, to its scripts.</summary>
    static Animator Fades(GameObject go, string function = null)
    {
        go.GetComponent<CanvasGroup>().alpha = 0f;
        foreach (var (state, alpha) in new[] { ("FadeIn", 1f), ("FadeOut", 0f) })
        {
            var clip = function == null ? new AnimationClip() : Clip(function);
            clip.SetCurve("", typeof(CanvasGroup), "m_Alpha", new AnimationCurve(new Keyframe(0f, 1f - alpha), new Keyframe(AnimationClip.PlaceholderLength, alpha)));
            go.GetComponent<Animator>().AddState(state, clip, state);
        }
        return go.GetComponent<Animator>();
    }
}
