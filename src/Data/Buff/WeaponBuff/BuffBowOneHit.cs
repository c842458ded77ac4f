/*
 * Marker data for a bow skill; its handler adds a buffed target's current HP as extra damage.
 */
using UnityEngine;

namespace SeldaVan
{
  [AddComponentMenu("武器技能/一击必杀所有中毒、出血、眩晕、冰冻、燃烧的敌人")]
  public class BuffBowOneHit : BuffDataMonobehaviour
  {
    public string Comment = "一击必杀所有中毒、出血、眩晕、冰冻、燃烧的敌人";
  }
}
