// Stand-in for spine-unity's SkeletonDataAsset and AtlasAsset: a placeholder skeleton data per asset,
// or one holding only the animations named for it.
using System;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
        public AtlasAsset[] atlasAssets;
        /// The animations the skeleton data holds, by name, as its exported file would; none: a placeholder holding any.
        public string[] animationNames = new string[0];
        [NonSerialized] SkeletonData m_Data;

        public SkeletonData GetSkeletonData(bool quiet)
        {
            return m_Data ?? (m_Data = new SkeletonData(animationNames));
        }
    }

    public class AtlasAsset : ScriptableObject
    {
        public Material[] materials;
    }
}
