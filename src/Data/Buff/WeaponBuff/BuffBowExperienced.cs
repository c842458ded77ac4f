/*
 * Holds the tuning values for a bow skill that adds a stacking attack-speed bonus after kills. The
 * handler rolls each min–max pair when its grade is initialised.
 */
using UnityEngine;

namespace SeldaVan
{
  [AddComponentMenu("武器技能/娴熟者弓箭,杀死敌人后增加8%攻击速度，持续15s")]
  public class BuffBowExperienced : BuffDataMonobehaviour
  {
    [Header("提升攻速百分比， 小数表示")]
    public float AtkSpeedPercentMin = 0.1f;
    public float AtkSpeedPercentMax = 0.1f;
    [Header("持续时间， 单位秒")]
    public float DurationMin = 15f;
    public float DurationMax = 15f;
    [Header("效果最多堆叠数量")]
    public int StackCount = 5;
  }
}
