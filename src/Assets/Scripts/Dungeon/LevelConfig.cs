/*
 * Unity asset holding three LayoutConfig arrays: R1, R2 and Camp.
 */
using SeldaVan;
using SCBUtility;
using UnityEngine;

namespace ProceduralDungeon
{
  public class LevelConfig : ScriptableObject
  {
    public LayoutConfig[] R1;

    public LayoutConfig[] R2;

    public LayoutConfig[] Camp;
  }
}
