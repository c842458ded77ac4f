/*
 * Sets per-renderer shader floats on Spine skeletons for a white flash (brightness) and a frozen
 * look (ice blend), and can refresh a hidden animated skeleton's pose. Both setters go through
 * SetFloat, which edits the MeshRenderer's MaterialPropertyBlock so the material asset itself is
 * left unchanged.
 */
using Spine.Unity;
using UnityEngine;

namespace SeldaVan
{
    /// <summary>
    /// Spine 渲染的材质效果 (闪白, 冰冻)
    /// </summary>
    public static class SkeletonRendererExtension
    {
        public const string BrightnessProperty = "_Brightness";
        public const string IceBlendProperty = "_IceTexBlendAmount";

        /// <summary>
        /// 亮度, 1 为原色, 越大越白
        /// </summary>
        public static void SetBrightness(this SkeletonRenderer skeleton, float brightness)
        {
            SetFloat(skeleton, BrightnessProperty, brightness);
        }

        /// <summary>
        /// 冰冻效果的混合程度 (0 ~ 1)
        /// </summary>
        public static void SetIceEffect(this SkeletonAnimation skeleton, float amount)
        {
            SetFloat(skeleton, IceBlendProperty, amount);
        }

        /// <summary>
        /// 渲染器被隐藏时仍然更新一次骨骼姿势
        /// </summary>
        public static void ForceInvisibleUpdate(this SkeletonRenderer skeleton)
        {
            var anim = skeleton as SkeletonAnimation;
            if (anim && anim.state != null)
            {
                // Update with a zero delta advances no time but applies the current animation
                // state to the skeleton; renderers that are not SkeletonAnimation, or that have no
                // state, are skipped.
                anim.Update(0f);
            }
        }

        private static void SetFloat(SkeletonRenderer skeleton, string property, float value)
        {
            if (!skeleton)
            {
                return;
            }
            var renderer = skeleton.GetComponent<MeshRenderer>();
            if (!renderer)
            {
                return;
            }
            var block = new MaterialPropertyBlock();
            // Reading the existing block first keeps other per-renderer overrides, such as the ice
            // amount while brightness changes. A null skeleton or a missing MeshRenderer makes the
            // call do nothing.
            renderer.GetPropertyBlock(block);
            block.SetFloat(property, value);
            renderer.SetPropertyBlock(block);
        }
    }
}
