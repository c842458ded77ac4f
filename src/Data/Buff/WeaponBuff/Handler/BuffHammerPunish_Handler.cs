/*
 * Hammer skill handler that returns a multiplier value of DamageRatio minus 1 against targets
 * whose HP fraction is at least LifePercent, and 0 otherwise.
 */
namespace SeldaVan
{
  public class BuffHammerPunish_Handler : WeaponBuffProperties<BuffHammerPunish>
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
    }

    public override string Name
    {
      get
      {
        return "惩戒";
      }
    }

    public override string Description
    {
      get
      {
        // Shows the threshold as a percent (0.5 shows as 50) and the ratio unchanged.
        return string.Format(this.DescFormat(this.DescKey(new int?())), (object) (this._data.LifePercent * 100f), (object) this._data.DamageRatio);
      }
    }

    public override IBuffCalDamageType CalDamageType
    {
      get
      {
        return IBuffCalDamageType.MULTIPLIER;
      }
    }

    protected override float OnCalDamage(UnitController owner, UnitController target, float orgDamage)
    {
      // For example, with ratio 2 and threshold 0.5, a target at 70/100 HP returns 1, while one at
      // 30/100 returns 0. The 1f factor keeps the division in floating point.
      if (target.CurrentHP * 1f / target.HPMAX >= this._data.LifePercent)
        return this._data.DamageRatio - 1f;
      return 0.0f;
    }

    protected override void OnBuffStart()
    {
    }

    protected override void OnBuffEnd()
    {
    }
  }
}
