/*
 * Timeline clip that runs a BehaviorTree with an external tree template. At graph creation the
 * asset resolves the scene tree and the named variable values into an ExternalTreeBehaviour. When
 * the clip starts playing, the behaviour installs the template, sets the variables and enables the
 * tree. Once clip time reaches the duration, it disables the tree and clears the template. When
 * the graph stops, it also clears the template.
 */
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using UnityEngine.Playables;
using UnityEngine;

[System.Serializable]
public class BehaviorTreePlayableAsset : PlayableAsset
{
    [System.Serializable]
    public class NamedObjectVariable<T> where T: Object
    {
        public string Name;
        public ExposedReference<T> Variable;

        /// <summary>
        /// Resolves the exposed scene reference through the graph's resolver.
        /// </summary>
        public T Value(PlayableGraph graph)
        {
            return Variable.Resolve(graph.GetResolver());
        }
    }

    [System.Serializable]
    public class NamedVariable
    {
        public enum Type
        {
            GameObject, Transform, Float, Object
        }
        public string Name;
        public Type VarType;
        public ExposedReference<GameObject> GameObject;
        public ExposedReference<Transform> Position;
        public ExposedReference<Object> Object;
        public float FloatValue;

        public object GetValue(PlayableGraph graph)
        {
            // Only the field that matches VarType is read. Transform yields a Vector3 snapshot of
            // its position, not the Transform itself.
            switch (VarType)
            {
                case Type.GameObject:
                    return GameObject.Resolve(graph.GetResolver());
                case Type.Transform:
                    return Position.Resolve(graph.GetResolver()).position;
                case Type.Float:
                    return FloatValue;
                case Type.Object:
                    return Object.Resolve(graph.GetResolver());
            }
            // Any other enum value yields null.
            return null;
        }
    }


    public ExposedReference<BehaviorTree> Tree;
    public ExternalBehaviorTree Template;
    public  NamedVariable[] Variables;

    public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
    {
        var playable = ScriptPlayable<ExternalTreeBehaviour>.Create(graph);
        var behaviour = playable.GetBehaviour();
        behaviour.Tree = Tree.Resolve(graph.GetResolver());
        behaviour.Template = Template;
        behaviour.Params = new Dictionary<string, object>();
        // Values are captured once, here. With duplicate names, the last entry wins.
        foreach (var v in Variables)
        {
            behaviour.Params[v.Name] = v.GetValue(graph);
        }
        return playable;
    }
}

public class ExternalTreeBehaviour : PlayableBehaviour
{
    public BehaviorTree Tree;
    public ExternalBehaviorTree Template;
    public Dictionary<string, object> Params;
    public override void OnGraphStart(Playable playable)
    {
        if (Tree)
        {
            // Stops the tree from starting on enable, so it only runs when the clip plays.
            Tree.StartWhenEnabled = false;
        }
    }
    //播放
    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        if (!Tree)
        {
            return;
        }

        Tree.ExternalBehavior = Template;

        foreach (var param in Params)
        {
            Tree.SetVariableValue(param.Key, param.Value);
        }
        Tree.EnableBehavior();
    }
    //播放时每帧执行
    public override void PrepareFrame(Playable playable, FrameData info)
    {
        // Time is measured from the clip's start, minus its lead time.
        var time = playable.GetTime() - playable.GetLeadTime();

        // Runs on every frame past the end, so disabling and clearing the template may repeat.
        if (Tree && time >= playable.GetDuration())
        {
            Tree.DisableBehavior();
            Tree.ExternalBehavior = null;
        }
    }
    //暂停 or Timeline末尾
    public override void OnGraphStop(Playable playable)
    {
        if (Tree)
        {
            Tree.ExternalBehavior = null;
        }
    }
}
