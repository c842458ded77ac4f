/*
 * Makes the camera trail the player. Awake records the camera's starting offset from the player,
 * so camer must be assigned before then; each frame the camera then covers a fraction deltaTime /
 * ElasticDuration of the gap to that offset point.
 */
using UnityEngine;
using LORVIRAUtility;
using Spine.Unity;
using Mivador;
using Rewired;

namespace SeldaVan
{
    public class PlayerController : MonoBehaviour
    {

        public float speed = 1;
        public float ElasticDuration = 0.5F;
        public GameObject camer;

        private CharacterController _cs;
        public SkeletonAnimation PlayerAnim;
        private Vector3 Offset;
        void Awake()
        {
            Offset = camer.transform.position - transform.position;
            PlayerAnim = this.GetComponentInChildren<SkeletonAnimation>();
        }

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // At 60 fps with ElasticDuration 0.5 the factor is about 0.033, so roughly 3% of the
            // remaining gap closes each frame; a smaller ElasticDuration gives a stiffer follow.
            camer.transform.position = Vector3.Lerp(camer.transform.position, transform.position + Offset, Time.deltaTime / ElasticDuration);
        }
    }
}
