/*
 * Spawns a short-lived stun effect when the parent grass object reports a hammer hit that moves it
 * to index 6; the effect is destroyed after 3 seconds.
 */
using UnityEngine;

namespace LordeTo
{
    public class IceFragmentSpawn : MonoBehaviour
    {
        [SerializeField]
        private GameObject stunFx;
        private void Awake()
        {
            var grass = GetComponentInParent<GrassBehaviourOptimized>();
            if (grass)
            {
                // Subscribes only if a GrassBehaviourOptimized exists in the parents; otherwise
                // nothing is ever spawned.
                grass.OnIndexChanged += SpawnIceFragment;
            }    
        }
        private void SpawnIceFragment(int idx, bool isHammer)
        {
            if(!stunFx || idx!=6 || !isHammer)
                return;
            Destroy(Instantiate(stunFx, transform.position, Quaternion.identity), 3f);
        }
    }
}
