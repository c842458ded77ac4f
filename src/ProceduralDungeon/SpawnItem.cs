/*
 * Creates or reuses an item and tweens it along an arc from one transform's position to another
 * transform's origin, leaving it parented under the target.
 */
using UnityEngine;

namespace Fungus
{
    /// <summary>
    /// NPC 把物品抛出, 落到指定的落点上
    /// </summary>
    public static class SpawnItem
    {
        const float Duration = 0.5f;
        const float Height = 0.64f;

        public static GameObject Create(GameObject prefab, Transform from, Transform to, bool detach)
        {
            var obj = Object.Instantiate(prefab);
            ThrowOut(obj, from, to, detach);
            return obj;
        }

        /// <summary>
        /// 物品从 from 沿抛物线落到 to, 成为 to 的子物体; detach 为 true 时落地后脱离
        /// </summary>
        public static void ThrowOut(GameObject obj, Transform from, Transform to, bool detach)
        {
            obj.SetActive(true);
            var t = obj.transform;
            // Parenting first while keeping the world position makes the start point a local
            // offset from the target, so the arc ends on the target even if the target moves.
            t.SetParent(to, true);
            t.position = from.position;
            var start = t.localPosition;
            // The height term 4p(1-p) is 0 at both ends and 1 at p=0.5, so the peak lift equals
            // Height (0.64); at p=0.25 the lift is 0.48.
            LeanTween.value(obj, 0f, 1f, Duration)
                .setOnUpdate(p => t.localPosition = Vector3.Lerp(start, Vector3.zero, p) + Vector3.up * (Height * 4f * p * (1f - p)))
                .setOnComplete(() =>
                {
                    // Sets the final position exactly, whatever value the last update used.
                    t.localPosition = Vector3.zero;
                    if (detach)
                        t.SetParent(null, true);
                });
        }
    }
}
