/*
 * Tracks charge time in scaled game time and sizes a bar. ShowAccum sets the cap and shows or
 * hides the bar, Update advances the elapsed time up to the cap, and callers read the time and
 * pass a fraction to UpdateAccum.
 */
using UnityEngine;

namespace SeldaVan
{
    /// <summary>
    /// 蓄力计时与蓄力条
    /// 显示期间 ShowTimeElapsed 按 Speed 增长, 到 ShowTimeMax 为蓄满
    /// </summary>
    public class PlayerAccumulator : MonoBehaviour
    {
        /// <summary>
        /// 蓄满所需时间的倍率 (减少蓄力时间的被动技能)
        /// </summary>
        public static float aimModifier = 1.0f;

        [Header("蓄力条 (按比例缩放 x)")]
        public Transform Bar;

        public float Speed = 1f;

        public float ShowTimeElapsed { get; set; }

        public float ShowTimeMax { get; set; } = 1f;

        private void Update()
        {
            // The time keeps advancing even while the bar is hidden, and it stops when timeScale
            // is 0.
            ShowTimeElapsed = Mathf.Min(ShowTimeElapsed + Time.deltaTime * Speed, ShowTimeMax);
        }

        public void ShowAccum(bool showAccum, float showTimeMax = 1f)
        {
            if (showAccum)
            {
                // The cap is scaled by the shared modifier. For example, an input of 2 with a
                // modifier of 0.5 gives a 1 s charge. Epsilon keeps the cap above zero, and hiding
                // the bar leaves the cap unchanged.
                ShowTimeMax = Mathf.Max(showTimeMax * aimModifier, Mathf.Epsilon);
            }
            if (Bar)
            {
                Bar.gameObject.SetActive(showAccum);
            }
        }

        /// <summary>
        /// 更新蓄力条的显示比例
        /// </summary>
        public void UpdateAccum(float percent)
        {
            if (Bar)
            {
                var scale = Bar.localScale;
                // Values outside 0 to 1 are clamped, so overcharge never widens the bar.
                scale.x = Mathf.Clamp01(percent);
                Bar.localScale = scale;
            }
        }

        public void ResetTimer()
        {
            ShowTimeElapsed = 0f;
        }
    }
}
