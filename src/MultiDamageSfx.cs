/*
 * Drives a Spine skeleton's per-stage animations from events of an IMultiDamageSource found on a
 * parent object. Each stage owns one animation track on swordsAnim, indexed from zero, while clip
 * names are built from format strings using the one-based stage number. Start subscribes to the
 * source and puts every track into its looping wait clip. A stage event plays that stage's start
 * clip and then its loop; a reset plays every stage's over clip and then returns it to wait.
 */
using Spine.Unity;
using UnityEngine;

namespace NorviLor
{
    public class MultiDamageSfx : MonoBehaviour
    {
        [SerializeField] private int totalStages = 3;
        /// <summary>
        /// Each pattern takes the one-based stage number padded to two digits, so stage 3 with
        /// "{0:D2}_wait" yields "03_wait".
        /// </summary>
        [SerializeField] string wait = "{0:D2}_wait";
        [SerializeField] string start = "{0:D2}_start";
        [SerializeField] string loop = "{0:D2}_loop";
        [SerializeField] string over = "{0:D2}_over";
        [SerializeField] string full = "all_start";

        [SerializeField] SkeletonAnimation swordsAnim;
        [SerializeField] SkeletonAnimation fullAnim;

        void Start()
        {
            var src = GetComponentInParent<IMultiDamageSource>();

            if (src != null)
            {
                src.OnReset += OnReset;
                src.OnStage += OnStage;
            }

            // Track i holds stage i + 1, so with totalStages 3, tracks 0 to 2 loop "01_wait" to
            // "03_wait".
            for (int i = 0; i < totalStages; i++)
            {
                var waitName = string.Format(wait, i + 1);
                swordsAnim.AnimationState.SetAnimation(i, waitName, true);
            }
        }

        void OnStage(int stage)
        {
            // Stages above totalStages are ignored, and the clamp below keeps the track index
            // within 0 to totalStages - 1.
            if (stage > totalStages)
                return;

            var index = Mathf.Clamp(stage - 1, 0, totalStages - 1);
            var startName = string.Format(start, stage);
            var entry = swordsAnim.AnimationState.SetAnimation(index, startName, false);
            var loopName = string.Format(loop, stage);
            // The loop is queued with a delay equal to the start clip's duration, so it begins as
            // the start clip ends.
            swordsAnim.AnimationState.AddAnimation(index, loopName, true, entry.Animation.Duration);
        }

        void OnReset()
        {
            for (int i = 0; i < totalStages; i++)
            {
                var overName = string.Format(over, i + 1);
                var entry = swordsAnim.AnimationState.SetAnimation(i, overName, false);
                var waitName = string.Format(wait, i + 1);
                swordsAnim.AnimationState.AddAnimation(i, waitName, true, entry.Animation.Duration);
            }
        }

        void OnFullDamage()
        {
            fullAnim.AnimationState.ClearTrack(0);
            fullAnim.AnimationState.AddAnimation(0, full, false, 0.5f);
        }
    }
}
