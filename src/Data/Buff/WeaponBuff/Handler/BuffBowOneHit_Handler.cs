/*
 * Bow skill handler that adds the target's whole current HP as extra damage whenever the target
 * carries at least one buff. It uses a fixed name and an unformatted description.
 */
namespace SeldaVan
{
  public class BuffBowOneHit_Handler : WeaponBuffProperties<BuffBowOneHit>
  {
    public float BossDamageMultiplier = 1f;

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
        return this.DescFormat(this.DescKey(new int?()));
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
        return IBuffCalDamageType.EXTRA;
      }
    }

    protected override float OnCalDamage(UnitController owner, UnitController target, float orgDamage)
    {
      float damage = 0.0f;
      // Every buff on the target counts. For example, a target at 50 HP with one buff takes 50
      // extra, and a buff-free target takes 0.
      if (target.TheBuffMgr.BuffCount() > 0)
        damage = target.CurrentHP;
      return damage;
    }
  }
}
