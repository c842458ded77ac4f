// Stand-in for spine-unity's SkeletonGhost module (an after-image trail): keeps its settings only.
using UnityEngine;

namespace Spine.Unity.Modules
{
    public class SkeletonGhost : MonoBehaviour
    {
        public bool ghostingEnabled = true;
        public float spawnRate = 0.05f;
    }
}
