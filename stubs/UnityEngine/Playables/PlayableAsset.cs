// Stand-in for UnityEngine.Playables.PlayableAsset: an asset that builds its playable in a graph.
namespace UnityEngine.Playables
{
    public abstract class PlayableAsset : ScriptableObject
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
        public virtual double duration { get { return double.PositiveInfinity; } }
    }
}
