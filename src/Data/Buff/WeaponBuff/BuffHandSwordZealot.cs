/*
 * Per-grade ranges for a damage bonus triggered by kills: the bonus as a fraction, the duration in
 * seconds and the maximum stacks. Comment is shown in an inspector text area.
 */
using UnityEngine;

namespace SeldaVan
{
  [AddComponentMenu("武器技能/杀死敌人后，增加 x% 伤害，持续 y 秒")]
  public class BuffHandSwordZealot : BuffDataMonobehaviour
  {
    [TextArea(5, 10)]
    public string Comment = "狂热者\r\n杀死敌人后，增加10%伤害，持续15s\r\n可叠加5层";
    [Header("提升伤害百分比， 小数表示")]
    public float DamagePercentMin = 0.1f;
    public float DamagePercentMax = 0.1f;
    [Header("持续时间， 单位秒")]
    public float DurationMin = 15f;
    public float DurationMax = 15f;
    [Header("效果最多堆叠数量")]
    public int StackCount = 5;
  }
}
