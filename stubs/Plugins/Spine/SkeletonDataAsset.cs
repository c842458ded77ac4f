// Stand-in for spine-unity's SkeletonDataAsset and AtlasAsset: a placeholder skeleton data per asset.
using System;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
        public AtlasAsset[] atlasAssets;
        [NonSerialized] SkeletonData m_Data;

        public SkeletonData GetSkeletonData(bool quiet)
        {
            return m_Data ?? (m_Data = new SkeletonData());
        }
    }

    public class AtlasAsset : ScriptableObject
    {
        public Material[] materials;
    }
}
