/*
 * On pickup, after a short delay, the local client's unit is re-skinned with the assigned Spine
 * skeleton. If no skeleton is set, its HP is set to zero instead.
 */
using UnityEngine;
using UnitSpawn;
using Spine.Unity;

namespace NorviLor
{
    public class PoisonPickup : ItemBase
    {
        #region Serilized_Fields
        [SerializeField] SkeletonDataAsset spine; //变身技能动画
        #endregion

        #region Public_Methods

        /// <summary>
        /// 玩家捡起道具时，变身或死亡
        /// </summary>
        public override void OnPickUp()
        {
            // Invoke looks up Morph and Suicide by name, so renaming them breaks the delayed call
            // without a compile error.
            if (spine)
                Invoke("Morph", 0.3f);
            else
                Invoke("Suicide", 1f);
            base.OnPickUp();
        }

        /// <summary>
        /// 玩家死亡
        /// </summary>
        private void Suicide()
        {
            // The unit is found by the local client index rather than passed in.
            GameObject go = UnitMgr.shared.GetUnit(GameNetWorkMgr.shared.ClientIndex);
            if (go)
            {
                var uc = go.GetComponent<SeldaVan.UnitController>();
                if (uc)
                    uc.CurrentHP = 0;
            }
        }
        /// <summary>
        /// 玩家变身
        /// </summary>
        private void Morph()
        {
            GameObject go = UnitMgr.shared.GetUnit(GameNetWorkMgr.shared.ClientIndex);
            if (go)
            {
                TranslatePlayer transP = go.GetComponentInChildren<TranslatePlayer>();
                SkeletonAnimation sa = transP ? transP.GetComponent<SkeletonAnimation>() : null;
                if (sa)
                {
                    sa.skeletonDataAsset = spine;
                    // Initialising with overwrite makes the new skeleton data replace the current
                    // one.
                    sa.Initialize(true);
                }
            }
        }
        #endregion
    }
}
