/*
 * Handler that rolls one extra-damage fraction per grade and adds orgDamage times that fraction on
 * every hit. Because _randomDamage is protobuf member 1, a serialised weapon keeps its rolled
 * bonus instead of re-rolling it.
 */
using ProtoBuf;

namespace SeldaVan
{
  [ProtoContract]
  public class BuffExtraDamage_Handler : WeaponBuffProperties<BuffExtraDamage>
  {
    [ProtoMember(1)]
    protected float _randomDamage = 0.0f;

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
      this._randomDamage = this.RandomRange(this._data.RandomExtraDamageMin, this._data.RandomExtraDamageMax);
    }

    public override string Name
    {
      get
      {
        return "造成额外伤害";
      }
    }

    public override string Description
    {
      get
      {
        // The fraction appears as a percent: 0.3 shows as 30.
        return string.Format(this.DescFormat(this.DescKey(new int?())), (object) (this._randomDamage * 100f));
      }
    }

    public override IBuffCalDamageType CalDamageType
    {
      get
      {
        return IBuffCalDamageType.EXTRA;
      }
    }

    public override IBuffCalSource CalSource
    {
      get
      {
        return IBuffCalSource.WITH_MULTIPLIER;
      }
    }

    /// <summary>
    /// Scales with the incoming damage. For example, a roll of 0.5 with orgDamage 40 adds 20 extra,
    /// and a zero orgDamage adds nothing.
    /// </summary>
    protected override float OnCalDamage(UnitController owner, UnitController target, float orgDamage)
    {
      return orgDamage * this._randomDamage;
    }

    public override void OnPickUp()
    {
    }

    public override void OnDropOff()
    {
    }

    protected override void OnBuffStart()
    {
    }

    protected override void OnBuffEnd()
    {
    }
  }
}
