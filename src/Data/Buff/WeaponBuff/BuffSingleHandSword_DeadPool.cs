/*
 * Range of the damage fraction added per 20 points of missing HP; the handler rolls it once per
 * grade.
 */
using UnityEngine;

namespace SeldaVan
{
  [AddComponentMenu("武器技能/每有1格生命没有补满，则增加 x 百分比伤害")]
  public class BuffSingleHandSword_DeadPool : BuffDataMonobehaviour
  {
    [Header("武器技能/每有1格生命没有补满，则增加 x 百分比伤害")]
    [Header("伤害值百分比, 小数表示")]
    public float DamageMin = 0.15f;
    public float DamageMax = 0.15f;
  }
}
