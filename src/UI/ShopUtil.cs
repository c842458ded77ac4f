/*
 * Keeps a static table of probabilities by name and provides a weighted random picker. A name that
 * was never lowered counts as 1, DecreaseProbability lowers a value but never below 0, and Reset
 * forgets every lowered value. TakeRandom draws without replacement from weights the caller
 * supplies.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 商店: 按权重随机选商品; 商品被买后降低其再出现的概率, 回到庇护所时重置
/// </summary>
public static class ShopUtil
{
    /// <summary>
    /// Shared by every caller for the whole run until Reset. Names missing from it count as 1.
    /// </summary>
    private static readonly Dictionary<string, float> _probabilities = new Dictionary<string, float>();

    public static float GetProbability(string name)
    {
        float probability;
        return name != null && _probabilities.TryGetValue(name, out probability) ? probability : 1f;
    }

    public static void DecreaseProbability(string name, float value)
    {
        if (name == null)
        {
            return;
        }
        // Example: two decreases of 0.6 on an unseen name give 1 - 0.6 = 0.4, then max(0, 0.4 -
        // 0.6) = 0.
        _probabilities[name] = Mathf.Max(0f, GetProbability(name) - value);
    }

    public static void Reset()
    {
        _probabilities.Clear();
    }

    /// <summary>
    /// 按权重不放回地随机取count个(权重为0的只在其余取完后才会被取)
    /// </summary>
    public static IEnumerable<T> TakeRandom<T>(IEnumerable<KeyValuePair<T, float>> items, int count)
    {
        // Works on a copy, so picked entries can be removed without touching the caller's
        // sequence. A count of zero or less, or an empty input, gives an empty result.
        var pool = items.ToList();
        var result = new List<T>();
        while (result.Count < count && pool.Count > 0)
        {
            // Negative weights count as zero. Example: weights A=2, B=0, C=3 give a total of 5.
            // With r = 3.5, A is passed (r becomes 1.5), B is skipped as zero weight, and C is
            // picked because 1.5 < 3.
            float total = pool.Sum(m => Mathf.Max(0f, m.Value));
            // This is the fallback for r landing exactly on total, which the float Random.Range
            // can return because its upper bound is inclusive.
            int index = pool.Count - 1;
            if (total > 0f)
            {
                float r = Random.Range(0f, total);
                for (int i = 0; i < pool.Count; i++)
                {
                    float weight = Mathf.Max(0f, pool[i].Value);
                    if (weight > 0f && r < weight)
                    {
                        index = i;
                        break;
                    }
                    r -= weight;
                }
                // If the fallback is a zero-weight entry, the last positive one is taken instead.
                // One always exists because total > 0.
                if (pool[index].Value <= 0f)
                {
                    index = pool.FindLastIndex(m => m.Value > 0f);
                }
            }
            else
            {
                // Only zero or negative weights remain, so one is drawn uniformly. This is why
                // such entries come out only after all positive ones.
                index = Random.Range(0, pool.Count);
            }
            result.Add(pool[index].Key);
            pool.RemoveAt(index);
        }
        return result;
    }
}
