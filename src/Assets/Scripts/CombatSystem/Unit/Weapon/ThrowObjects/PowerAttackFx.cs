/*
 * Instantiates StartPrefab as a child, removes it after 3 s, and half a second in adds LoopPrefab
 * as a child that stays attached.
 */
using System.Collections;
using UnityEngine;


namespace SeldaVan
{
    public class PowerAttackFx : MonoBehaviour
    {

        public ParticleSystem StartPrefab;
        public ParticleSystem LoopPrefab;

        private IEnumerator Start()
        {
            var startFx = Instantiate(this.StartPrefab, this.transform);
            startFx.transform.localPosition = Vector3.zero;
            Destroy(startFx.gameObject,3);
            yield return new WaitForSeconds(0.5f);
            var fx = Instantiate(this.LoopPrefab, this.transform);
            fx.transform.localPosition = Vector3.zero;
        }
    }
}
