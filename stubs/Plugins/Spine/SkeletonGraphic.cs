// Stand-in for spine-unity's SkeletonGraphic: a UI graphic whose AnimationState advances with
// Time.deltaTime each frame and delivers its track events. Nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    public class SkeletonGraphic : MaskableGraphic, IAnimationStateComponent
    {
        /// The data the graphic plays; a placeholder when the host assigns none.
        public SkeletonDataAsset skeletonDataAsset;
        [NonSerialized] Skeleton m_Skeleton;
        [NonSerialized] AnimationState m_State;

        public AnimationState AnimationState { get { Initialize(); return m_State; } }

        protected override void Awake() { Initialize(); }

        void Initialize()
        {
            if (m_State != null) return;
            if (skeletonDataAsset == null) skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
            m_Skeleton = new Skeleton(skeletonDataAsset.GetSkeletonData(false));
            m_State = new AnimationState(m_Skeleton.Data);
        }

        void Update()
        {
            if (m_State == null) return;
            m_State.Update(Time.deltaTime);
            m_State.Apply(m_Skeleton);
        }
    }
}
