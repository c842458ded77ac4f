/*
 * When its timeline clip starts, sets the loop point on the PartialLoopAudio and plays the clip
 * there, or fades that source out when no clip is set.
 */
using UnityEngine;
using UnityEngine.Playables;

public class LoopAudioBehaviour : PlayableBehaviour
{
    public PartialLoopAudio audio;
    public AudioClip clip;
    public float loopTime;

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        audio.LoopTime = loopTime;
        if (clip){
            audio.Play(clip);
        }
        else {
            audio.StartCoroutine(audio.CoStop());
        }
    }
}
