using System;
using SeldaVan;
using UnityEngine;
using UnityEngine.Playables;


[Serializable]
public class ReplacePigBossAsset : PlayableAsset
{
	public ExposedReference<GameObject> FakeBoss;
	public GameObject RealBossPrefab;

	public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
	{
	    var playable = ScriptPlayable<ReplacePigBossBehaviour>.Create(graph);
	    ReplacePigBossBehaviour template = playable.GetBehaviour();

        template.FakeBoss = this.FakeBoss.Resolve(graph.GetResolver());
	    template.RealBossPrefab = this.RealBossPrefab;
	    return playable;
	}
}


public class ReplacePigBossBehaviour : PlayableBehaviour
{
    public GameObject FakeBoss;
    public GameObject RealBossPrefab;

    public override void OnBehaviourPlay(Playable playable, FrameData info)
    {
        FakeBoss.SetActive(false);

        GameObject Boss = GameObject.Instantiate(RealBossPrefab);

        // Only position and scale are copied; the new boss's rotation stays as instantiated.
        Boss.transform.position = FakeBoss.transform.position;
        Boss.transform.localScale = FakeBoss.transform.localScale;
        Boss.GetComponent<UnitController>().Orientation = UnitOrientation.LEFT;
    }
}
