// The player prefab's slow-motion effects: the duel's zoom and the bounced bullet's ball. Each slows the game
// and zooms in while its animation plays; the clip's last frame calls OnAnimationFinish. And the animation
// clips of the game's animators, with their events.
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
}
