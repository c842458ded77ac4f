/*
 * The handler rolls one fraction from this range per grade and adds that fraction of the hit as
 * extra damage.
 */
using UnityEngine;

namespace SeldaVan
{
  [AddComponentMenu("武器技能/造成额外伤害")]
  public class BuffExtraDamage : BuffDataMonobehaviour
  {
    [Header("武器技能/造成额外伤害")]
    public float RandomExtraDamageMin = 0.3f;
    public float RandomExtraDamageMax = 1f;
  }
}
