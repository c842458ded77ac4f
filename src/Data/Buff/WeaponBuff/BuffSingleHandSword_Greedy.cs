/*
 * Range of the max-HP fraction healed per enemy kill; 0.01 heals 1% of max HP, accumulated across
 * kills.
 */
using UnityEngine;

namespace SeldaVan
{
  [AddComponentMenu("武器技能/杀死敌人回复x百分比HP")]
  public class BuffSingleHandSword_Greedy : BuffDataMonobehaviour
  {
    [Header("武器技能/杀死敌人回复x百分比HP")]
    [Header("使用小数表示 例如 0.01")]
    public float MinRecoveryHPPercent = 0.01f;
    public float MaxRecoveryHPPercent = 0.01f;
  }
}
