/*
 * Settings for a hammer stun: targets at or above LifePercent of max HP are stunned for
 * BuffDuration seconds.
 */
using UnityEngine;

namespace SeldaVan
{
  [AddComponentMenu("武器技能/碎骨锤,击晕生命50%以上的敌人1s(boss免疫)")]
  public class BuffHammerBreaker : BuffDataMonobehaviour
  {
    [Header("碎骨锤,击晕生命50%以上的敌人1s(boss免疫)")]
    public float LifePercent = 0.5f;
    public float BuffDuration = 1f;
  }
}
