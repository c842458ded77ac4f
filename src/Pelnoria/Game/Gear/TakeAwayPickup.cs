/*
 * Lets an item be put back into the world: releasing the consume button clones this object 0.2
 * units in front of the owning unit along its orientation, at unit scale and active, before the
 * base handling runs.
 */
using UnityEngine;
using Mivador;
using SCBUtility;

namespace NorviLor
{
    public class TakeAwayPickup : ItemBase
    {
        public override bool OnConsumeBtnDown()
        {
            return false;
        }

        public override bool OnConsumeBtnUp()
        {
            var go = UnityEngine.Object.Instantiate(gameObject);
            var dir = (UnityEngine.Vector3)SCBUtility.UnitUtility.Oritation2Direction(Mgr.UC.Orientation);
            go.transform.position = Mgr.UC.transform.position + dir * 0.2f;
            go.transform.localScale = Vector3.one;
            go.SetActive(true);
            return base.OnConsumeBtnUp();
        }
        
        /// <summary>
        /// Prefixes DbId with T, e.g. DbId 12 gives T12.
        /// </summary>
        public string CoverFlowName  => $"T{DbId}";

        protected override bool ShowCountTip => false;
    }
}
