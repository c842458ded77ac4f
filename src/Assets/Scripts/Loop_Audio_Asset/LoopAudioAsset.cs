/*
 * Timeline clip asset that builds a LoopAudioBehaviour for each playable, copying the clip and
 * loop point and resolving the scene PartialLoopAudio through the graph's exposed-reference
 * resolver.
 */
using UnityEngine;
using UnityEngine.Playables;


[System.Serializable]
public class LoopAudioAsset : PlayableAsset
{
    public ExposedReference<PartialLoopAudio> audio;
    public AudioClip clip;
    public float loopTime;

    public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
    {
        var playable = ScriptPlayable<LoopAudioBehaviour>.Create(graph);
        var behaviour = playable.GetBehaviour();
        behaviour.clip = clip;
        behaviour.loopTime = loopTime;
        behaviour.audio = audio.Resolve(graph.GetResolver());

        return playable;
    }
}
