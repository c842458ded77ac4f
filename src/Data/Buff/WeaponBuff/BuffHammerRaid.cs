/*
 * Sets the debuff type, duration and per-second damage that the handler applies on the first hit
 * after a roll.
 */
using UnityEngine;

namespace SeldaVan
{
  [AddComponentMenu("武器技能/奇袭之锤, 翻滚打晕敌人")]
  public class BuffHammerRaid : BuffDataMonobehaviour
  {
    public BuffMgr.BuffEnum BuffType = BuffMgr.BuffEnum.STUN;
    public float Duration = 3f;
    [Header("翻滚后的第一击击晕敌人")]
    public float DamagePerSecond;
  }
}
