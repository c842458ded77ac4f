/*
 * Picks random subsets with a partial Fisher-Yates shuffle on a copied list, and samples points in
 * a disk. The subset methods return that list directly.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MoonSharp.Interpreter
{
    /// <summary>
    /// 随机工具扩展: 随机取子集(结果立即生成, 多次遍历结果一致), 单位圆内随机点
    /// </summary>
    public static class RandomExtensions
    {
        /// <summary>
        /// 用UnityEngine.Random随机取count个(不重复)
        /// </summary>
        public static IEnumerable<T> TakeRandom<T>(this IEnumerable<T> source, int count)
        {
            // Copying leaves the source untouched and fixes the result before it is returned.
            var list = source.ToList();
            // Negative counts become 0 and oversized ones are capped; for example, asking for 10
            // of 3 items returns all 3.
            count = Mathf.Clamp(count, 0, list.Count);
            for (int i = 0; i < count; i++)
            {
                // The int overload excludes its max, so each step swaps a still-unpicked item into
                // slot i; after count steps, the leading slots hold a uniform random pick.
                int j = UnityEngine.Random.Range(i, list.Count);
                Swap(list, i, j);
            }
            list.RemoveRange(count, list.Count - count);
            return list;
        }

        /// <summary>
        /// 用给定的System.Random随机取count个(不重复), 同一种子结果相同
        /// </summary>
        public static IEnumerable<T> TakeRandom<T>(this IEnumerable<T> source, System.Random random, int count)
        {
            var list = source.ToList();
            count = Mathf.Clamp(count, 0, list.Count);
            for (int i = 0; i < count; i++)
            {
                // Next also excludes its upper bound, matching the Unity overload.
                int j = random.Next(i, list.Count);
                Swap(list, i, j);
            }
            list.RemoveRange(count, list.Count - count);
            return list;
        }

        /// <summary>
        /// 随机打乱全部
        /// </summary>
        public static IEnumerable<T> TakeRandom<T>(this IEnumerable<T> source, System.Random random)
        {
            // int.MaxValue is clamped to the item count, which shuffles every element.
            return source.TakeRandom(random, int.MaxValue);
        }

        /// <summary>
        /// 单位圆内均匀分布的随机点
        /// </summary>
        public static Vector2 InUnitCircle(this System.Random random)
        {
            double angle = random.NextDouble() * 2.0 * System.Math.PI;
            // The square root makes points uniform by area; without it they would bunch toward the
            // centre.
            double radius = System.Math.Sqrt(random.NextDouble());
            return new Vector2((float)(radius * System.Math.Cos(angle)), (float)(radius * System.Math.Sin(angle)));
        }

        private static void Swap<T>(List<T> list, int i, int j)
        {
            T temp = list[i];
            list[i] = list[j];
            list[j] = temp;
        }
    }
}
