// The player prefab's slow-motion effects: the duel's zoom and the bounced bullet's ball. Each slows the game
// and zooms in while its animation plays; the clip's last frame calls OnAnimationFinish.
using SeldaVan;
using UnityEngine;

public static partial class Scenes
{
    static void SlowMotionEffects(GameObject player, PlayerDuelSystem duel)
    {
        var clip = new AnimationClip();
        clip.AddEvent(new AnimationEvent { functionName = "OnAnimationFinish", time = AnimationClip.PlaceholderLength });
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
}
