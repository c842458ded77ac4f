/*
 * Bow skill handler that boosts damage only when the target stands inside a distance band around
 * the owner. It reports a multiplier-type value. The description shows DamagePercent as a
 * percentage, using a key chosen by the data's BowType.
 */
using UnityEngine;

namespace SeldaVan
{
  public class BuffBowCombatAndSnipper_Handler : WeaponBuffProperties<BuffBowCombatAndSnipper>
  {
    protected override void OnAwake()
    {
    }

    public override NorviLor.WeaponGradeEnum MinGrade
    {
      get
      {
        return NorviLor.WeaponGradeEnum.CUSTOM;
      }
    }

    protected override void OnInitGrade(NorviLor.WeaponGradeEnum grade)
    {
      base.OnInitGrade(grade);
    }

    public override string Name
    {
      get
      {
        return "猎杀者";
      }
    }

    public override string Description
    {
      get
      {
        // Converts the fraction to a percent for display: 1.5 shows as 150.
        return string.Format(this.DescFormat(this.DescKey(new int?((int) this._data.BowType))), (object) (this._data.DamagePercent * 100f));
      }
    }

    protected override void OnBuffStart()
    {
    }

    protected override void OnBuffEnd()
    {
    }

    public override IBuffCalDamageType CalDamageType
    {
      get
      {
        return IBuffCalDamageType.MULTIPLIER;
      }
    }

    /// <summary>
    /// Measures the straight-line distance between the owner and target positions, including both
    /// band edges.
    /// </summary>
    protected override float OnCalDamage(UnitController owner, UnitController target, float orgDamage)
    {
      double num = 0.0;
      float magnitude = (((Component) owner).gameObject.transform.position - ((Component) target).gameObject.transform.position).magnitude;
      // Returns DamagePercent minus 1, floored at 0. For example, with Near 3, Far 8 and
      // DamagePercent 1.5, a distance of 5 returns 0.5, while a distance of 10 returns 0.
      if ((double) magnitude >= (double) this._data.Near && (double) magnitude <= (double) this._data.Far)
        num = (double) Mathf.Max(0.0f, this._data.DamagePercent - 1f);
      return (float) num;
    }
  }
}
