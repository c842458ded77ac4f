/*
 * At start, attaches a dandelion that follows a random bone to roughly one in five child grass
 * skeletons, one per frame. When the grass above changes state, the dandelion bursts into a
 * particle effect and is removed.
 */
using Spine.Unity;
using System.Collections;
using MoonSharp.Interpreter;
using System.Linq;
using UnityEngine;

public class GrassDecoration : MonoBehaviour {

    [SerializeField]
    BoneFollower DandelionOnGrass;

    [SerializeField]
    ParticleSystem DandelionFx;

    [SerializeField]
    string[] boneNames;

    IEnumerator Start() {

        // decorate one of 5 grasses randomly

        SkeletonAnimation[] grasses = GetComponentsInChildren<SkeletonAnimation>();
        // Integer division: 12 grasses pick 2, fewer than 5 pick none.
        var selected = grasses.TakeRandom(grasses.Count() / 5);  // 1/5

        foreach (var grass in selected) {
            BoneFollower dandelion = Instantiate<BoneFollower>(DandelionOnGrass, grass.transform);
            var sprite = grass.GetComponent<Renderer>();
            dandelion.GetComponent<Renderer>().sortingOrder = sprite.sortingOrder + 1;
            dandelion.SkeletonRenderer = grass;
            dandelion.followLocalScale = false;
            dandelion.SetBone(boneNames[Random.Range(0, boneNames.Length)]);

            GrassBehaviourOptimized script = grass.GetComponentInParent<GrassBehaviourOptimized>();
            if (script) {
                script.OnIndexChanged += (int index, bool isHammer) => {
                    // The check returns early once the dandelion is destroyed, so only the first
                    // state change bursts it.
                    if (!dandelion) {
                        return;
                    }
                    (Instantiate<ParticleSystem>(DandelionFx)).transform.position = dandelion.transform.position;
                    Destroy(dandelion.gameObject);
                };
            }

            // Spreads the instantiation over frames, one dandelion per frame.
            yield return null;
        }
    }
}
