// Stand-in for spine-unity's SkeletonRenderer and SkeletonAnimation. A component without skeleton
// data gets a placeholder SkeletonDataAsset when it initializes (see SkeletonData for what the
// placeholder holds). SkeletonAnimation's Update advances its AnimationState by Time.deltaTime times
// its timeScale, delivers the track events, then raises UpdateLocal. Nothing is drawn.
using System;
using UnityEngine;

namespace Spine.Unity
{
    public delegate void UpdateBonesDelegate(ISkeletonAnimation animated);

    public interface ISkeletonAnimation { }

    public interface IAnimationStateComponent
    {
        AnimationState AnimationState { get; }
    }

    [RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public bool addNormals;
        internal bool valid;
        [NonSerialized] public Skeleton skeleton;
        SkeletonDataAsset m_Placeholder;

        public SkeletonDataAsset SkeletonDataAsset { get { return skeletonDataAsset; } }
        public Skeleton Skeleton { get { Initialize(false); return skeleton; } }

        void Awake() { Initialize(false); }

        public virtual void Initialize(bool overwrite)
        {
            if (!NeedsInitialize(overwrite)) return;
            if (skeletonDataAsset == null)
            {
                skeletonDataAsset = m_Placeholder = ScriptableObject.CreateInstance<SkeletonDataAsset>();
                m_Placeholder.name = name + "_SkeletonData";
            }
            skeleton = new Skeleton(skeletonDataAsset.GetSkeletonData(false));
            valid = true;
        }

        // A placeholder given while no data was assigned is replaced once real data is assigned.
        internal bool NeedsInitialize(bool overwrite)
        {
            return overwrite || !valid || (m_Placeholder != null && skeletonDataAsset != m_Placeholder);
        }
    }

    public class SkeletonAnimation : SkeletonRenderer, ISkeletonAnimation, IAnimationStateComponent
    {
        [NonSerialized] public AnimationState state;
        [SerializeField] string _animationName;
        public bool loop;
        public float timeScale = 1f;

        public event UpdateBonesDelegate UpdateLocal;

        public AnimationState AnimationState { get { return state; } }

        // Track 0's animation. Setting the name last set does nothing (callers set null first to
        // restart it); null or empty clears track 0; another name plays on track 0 with `loop`.
        public string AnimationName
        {
            get
            {
                if (!valid) return null;
                var current = state.GetCurrent(0);
                return current == null ? null : current.Animation.Name;
            }
            set
            {
                if (_animationName == value && valid) return;
                _animationName = value;
                if (!valid) return;
                if (string.IsNullOrEmpty(value)) state.ClearTrack(0);
                else state.SetAnimation(0, value, loop);
            }
        }

        public override void Initialize(bool overwrite)
        {
            bool rebuild = NeedsInitialize(overwrite);
            base.Initialize(overwrite);
            if (!rebuild) return;
            state = new AnimationState(skeleton.Data);
            if (!string.IsNullOrEmpty(_animationName)) state.SetAnimation(0, _animationName, loop);
        }

        public void ClearState()
        {
            if (state != null) state.ClearTracks();
        }

        void Update() { Update(Time.deltaTime); }

        public void Update(float deltaTime)
        {
            if (!valid) return;
            state.Update(deltaTime * timeScale);
            state.Apply(skeleton);
            UpdateLocal?.Invoke(this);
            skeleton.UpdateWorldTransform();
        }
    }
}
