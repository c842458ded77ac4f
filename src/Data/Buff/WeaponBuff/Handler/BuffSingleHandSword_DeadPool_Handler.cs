/*
 * Single-hand-sword skill handler that targets the weapon. It returns a multiplier value that
 * grows with the owner's missing HP. OnInitGrade rolls the per-step fraction, and OnCalDamage
 * counts missing HP in steps of 20.
 */
namespace SeldaVan
{
  public class BuffSingleHandSword_DeadPool_Handler : WeaponBuffProperties<BuffSingleHandSword_DeadPool>
  {
    private float _damagePercent;
    private bool _bDamageInc;

    protected override void OnAwake()
    {
      this.Target = IBuffTargetEnum.WEAPON;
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
      this._damagePercent = this.RandomRange(this._data.DamageMin, this._data.DamageMax);
    }

    public override string Name
    {
      get
      {
        return "死士";
      }
    }

    public override string Description
    {
      get
      {
        // The fraction is passed unchanged, so 0.15 shows as 0.15.
        return string.Format(this.DescFormat(this.DescKey(new int?())), (object) this._damagePercent);
      }
    }

    protected override void OnBuffStart()
    {
    }

    protected override void OnBuffEnd()
    {
      // _bDamageInc guards the undo so IncreaseBaseDamage is lowered only while the flag is set.
      if (!this._bDamageInc)
        return;
      this.Parent.UC.AddUnitProperty("IncreaseBaseDamage", -this._damagePercent);
      this._bDamageInc = false;
    }

    public override IBuffCalDamageType CalDamageType
    {
      get
      {
        return IBuffCalDamageType.MULTIPLIER;
      }
    }

    public override IBuffCalSource CalSource
    {
      get
      {
        return IBuffCalSource.WITH_MULTIPLIER;
      }
    }

    protected override float OnCalDamage(UnitController owner, UnitController target, float orgDamage)
    {
      // If the HP values are integers, the division truncates. For example, HPMAX 100 and
      // CurrentHP 55 give 45/20 = 2 steps, and 2 × 0.15 returns 0.3. Full HP returns 0.
      return (owner.HPMAX - owner.CurrentHP) / 20 * this._damagePercent;
    }
  }
}
