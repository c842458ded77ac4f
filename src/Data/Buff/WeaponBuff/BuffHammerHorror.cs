/*
 * Data for a hammer skill. Its handler spawns PrefabExplosion at the wielder when the attack index
 * equals AttackIndex, and DescIndex selects the description key.
 */
using UnityEngine;

namespace SeldaVan
{
  [AddComponentMenu("武器技能/恐怖之锤, 爆炸并燃烧敌人")]
  public class BuffHammerHorror : BuffDataMonobehaviour
  {
    public int AttackIndex = 3;
    [Header("恐怖之锤, 爆炸并燃烧敌人, 爆炸prefab")]
    public GameObject PrefabExplosion;
    [SerializeField]
    private int descIndex;

    public int DescIndex
    {
      get
      {
        return this.descIndex;
      }
    }
  }
}
