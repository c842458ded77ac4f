/*
 * Handles hits on shrubs. It tints the sprite when frozen and spawns a cut effect pointing away
 * from the camera. A rolling or charging player cuts the shrub through GrassBehaviourOptimized
 * instead of taking the normal hit. Start must run before Freeze, because Freeze reuses the
 * property block and renderer that Start sets up.
 */
using UnityEngine;

namespace SeldaVan
{
    public class ShrubHit : UnitHit
    {
        [SerializeField]
        private GameObject cutPrefab;

        private SpriteRenderer _renderer;
        private MaterialPropertyBlock mpb;
		

        private void Start()
        {
            mpb = new MaterialPropertyBlock();
            _renderer = GetComponentInChildren<SpriteRenderer>();
            // The sprite's texture goes into the block so that applying the block keeps the sprite
            // image.
            mpb.SetTexture("_MainTex", _renderer.sprite.texture);
        }

        public void Freeze(bool frozen)
        {
            // Ice blend of 0.6 when frozen, 0 otherwise.
            mpb.SetFloat("_IceTexBlendAmount", frozen ? 0.6f : 0);
            _renderer.SetPropertyBlock(mpb);
        }

        public void ShowCutEffect()
        {
            var sa = GetComponentInChildren<SpaceArrangement>();
            // With a SpaceArrangement child the effect is placed at its Owner, otherwise at this
            // shrub.
            var owner = sa ? sa.Owner.transform : this.transform;
            
            if (CameraFollower.active)
            {
                Vector2 fwd, tofwd;
                fwd = CameraFollower.active.transform.position;
                // The effect is rotated from +X toward the vector from camera to owner, so it
                // points away from the camera; without an active CameraFollower nothing spawns.
                tofwd = (Vector2) owner.position - fwd;
                var rot = Quaternion.FromToRotation(Vector2.right, tofwd);
                // Effect
                Object.Destroy(Object.Instantiate(cutPrefab, owner.position, rot), 5f);
            }
        }
        
        public override void OnTriggerEnter2DGameObject(GameObject otherGo)
        {
            if (PlayerRoll(otherGo))
            {
                // A roll hands the cut to GrassBehaviourOptimized and skips the base hit; if no
                // such parent exists, the base handler runs.
                var gb = GetComponentInParent<GrassBehaviourOptimized>();
                if (gb)
                {
                    gb.DodgeToCut();
                    return;
                }
            }

            base.OnTriggerEnter2DGameObject(otherGo);
        }

        bool PlayerRoll(GameObject player)
        {
            var uc = player.GetComponentInParent<UnitController>();
            // Only the UnitTread layer counts; a positive PlayerCharge property, or a current
            // action starting with "roll" in any case, qualifies.
            if (uc && player.layer == LayerMask.NameToLayer("UnitTread"))
            {
                if (uc.GetUnitProperty("PlayerCharge", 0f) > 0)
                {
                    return true;
                }

                var ac = uc.ActionMgr.ActiveActionCategory.CurAction;
                if (ac.StartsWith("roll", System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Empty override: shrubs play no hit special effect.
        /// </summary>
        protected override void OnHitSpecialEffect(GameObject damageSourceGo) { }
    }
}
