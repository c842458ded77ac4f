/*
 * Timeline clip asset that resolves a BehaviorTree and a Transform from the graph's exposed
 * references into a PostAiPositonBehaviour. When the clip plays, the behaviour enables the tree.
 */
using System;
using BehaviorDesigner.Runtime;
using UnityEngine;
using UnityEngine.Playables;


[Serializable]
public class SendBehaviorEvent : PlayableAsset
{
    public ExposedReference<BehaviorTree> tree;
    public ExposedReference<Transform> position;
    public string message;


	// Factory method that generates a playable based on this asset
	public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
    {
        var playable = ScriptPlayable<PostAiPositonBehaviour>.Create(graph);
        var template = playable.GetBehaviour();

        template.Message = this.message;
        template.AI = tree.Resolve(graph.GetResolver());
        // The position is read once, at graph creation; later movement of that Transform is not
        // seen by the behaviour.
        template.Position = position.Resolve(graph.GetResolver()).position;

        return playable;
    }
}


public class PostAiPositonBehaviour : PlayableBehaviour
{
    public BehaviorTree AI;
    public string Message;
    public Vector3 Position;


    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        AI.enabled = true;
    }
}
