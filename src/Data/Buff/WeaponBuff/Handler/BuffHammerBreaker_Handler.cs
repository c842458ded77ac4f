/*
 * Hammer skill handler that stuns the target when its HP fraction is at or above LifePercent and
 * adds no damage itself. The stun is a zero-damage BuffPeriodicDamage_Handler of type STUN that
 * lasts BuffDuration seconds, with at most one stack.
 */
namespace SeldaVan
{
  public class BuffHammerBreaker_Handler : WeaponBuffProperties<BuffHammerBreaker>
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
        return "碎骨锤";
      }
    }

    public override string Description
    {
      get
      {
        // LifePercent appears as a percent, e.g. 0.5 shows as 50, followed by the stun duration in
        // seconds.
        return string.Format(this.DescFormat(this.DescKey(new int?())), (object) (this._data.LifePercent * 100f), (object) this._data.BuffDuration);
      }
    }

    protected override float OnCalDamage(UnitController owner, UnitController target, float orgDamage)
    {
      // Multiplying by 1f makes the division floating-point. A target at 60 of 100 HP gives 0.6
      // and is stunned against 0.5; one at 40 gives 0.4 and is not.
      if (target.CurrentHP * 1f / target.HPMAX >= this._data.LifePercent)
      {
        BuffPeriodicDamage_Handler buffPeriodicDamageHandler = new BuffPeriodicDamage_Handler();
        buffPeriodicDamageHandler.Target = IBuffTargetEnum.TARGET;
        buffPeriodicDamageHandler.Duration = this._data.BuffDuration;
        buffPeriodicDamageHandler.Damage = 0.0f;
        buffPeriodicDamageHandler.DamageInterval = 1f;
        buffPeriodicDamageHandler.BuffType = BuffMgr.BuffEnum.STUN;
        buffPeriodicDamageHandler.MaxBuffCount = 1;
        // A fresh stun buff is created per qualifying hit, and the target's buff manager applies
        // it.
        target.TheBuffMgr.AddBuff((BuffProperties) buffPeriodicDamageHandler);
      }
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
