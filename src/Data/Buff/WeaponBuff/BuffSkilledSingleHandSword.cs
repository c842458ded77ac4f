/*
 * The combo hit index, counted from 1, that deals TimesOfDamage. The handler may replace
 * TimesOfDamage with a value read from the database.
 */
using UnityEngine;

namespace SeldaVan
{
  [AddComponentMenu("武器技能/连击的最后一击3倍伤害")]
  public class BuffSkilledSingleHandSword : BuffDataMonobehaviour
  {
    [Header("武器技能/连击的最后一击3倍伤害")]
    [Header("start from 1")]
    public float LastAttackIndex = 3f;
    public float TimesOfDamage = 3f;
  }
}
