/*
 * The handler applies DamageRatio as a multiplier against targets whose HP fraction is at least
 * LifePercent.
 */
using UnityEngine;

namespace SeldaVan
{
  [AddComponentMenu("武器技能/惩戒,对生命50%以上的敌人造成2倍伤害")]
  public class BuffHammerPunish : BuffDataMonobehaviour
  {
    [Header("惩戒,对生命50%以上的敌人造成2倍伤害")]
    public float LifePercent = 0.5f;
    public float DamageRatio = 2f;
  }
}
