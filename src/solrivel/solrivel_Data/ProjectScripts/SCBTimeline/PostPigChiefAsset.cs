/*
 * Timeline clip that, when it starts playing, sets the resolved AI unit's orientation and enables
 * its behavior tree.
 */
using UnityEngine;
using UnityEngine.Playables;
using SeldaVan;

[System.Serializable]
public class PostPigChiefAsset : PlayableAsset
{
    public ExposedReference<BehaviorDesigner.Runtime.BehaviorTree> ai;
    public string message;
    public UnitOrientation orientation;

    public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
    {
        var playable = ScriptPlayable<PostAiBehaviour>.Create(graph);
        var behaviour = playable.GetBehaviour();
        behaviour.AI = ai.Resolve(graph.GetResolver());
        behaviour.Message = message;
        behaviour.Orientation = orientation;
        return playable;
    }
}

public class PostAiBehaviour : PlayableBehaviour
{
    public BehaviorDesigner.Runtime.BehaviorTree AI;
    public string        Message;
    public UnitOrientation Orientation;

    

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        var uc = AI.GetComponent<UnitController>();
        // Orientation is set only when the tree's object has a UnitController, but the tree is
        // enabled either way.
        if (uc)
        {
            uc.Orientation = Orientation;
        }
        AI.enabled = true;
    }
}
