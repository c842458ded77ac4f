/*
 * Sword skill handler that heals its own unit by a fraction of max HP for each enemy it kills.
 * Fractional healing accumulates in _inernalHP, which is reset when the buff starts. Only whole
 * points are added to CurrentHP, and the remainder carries over to later kills.
 */
using UnityEngine;

namespace SeldaVan
{
  public class BuffSingleHandSword_Greedy_Handler : WeaponBuffProperties<BuffSingleHandSword_Greedy>
  {
    private float _hprecovery;
    /// <summary>
    /// Holds the healing not yet applied, always below 1 after each kill is handled.
    /// </summary>
    private float _inernalHP;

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
      this._hprecovery = this.RandomRange(this._data.MinRecoveryHPPercent, this._data.MaxRecoveryHPPercent);
    }

    public override string Name
    {
      get
      {
        return "贪婪之刃";
      }
    }

    public override string Description
    {
      get
      {
        // Rounds the percent up: 0.012 shows as 2.
        return string.Format(this.DescFormat(this.DescKey(new int?())), (object) Mathf.CeilToInt((float) ((double) this._hprecovery * 100.0)));
      }
    }

    protected override void OnBuffStart()
    {
      this._inernalHP = 0.0f;
    }

    protected override void OnBuffEnd()
    {
    }

    [Mivador.OnMessage("UnitAKillUnitB")]
    private void OnMsgAtk(object UC_A, object UC_B)
    {
      try
      {
        UnitDamageParam unitDamageParam = UC_A as UnitDamageParam;
        // The killer is matched by instance ID rather than object reference.
        if (this.Parent.UC.UnitInstanceID != unitDamageParam.Source.UnitInstanceID)
          return;
        UnitController unitController = UC_B as UnitController;
        // Only victims on the EnemyUnit or EnemyUnitDefence layers count. A payload that is not a
        // UnitController throws and is swallowed.
        if (((Component) unitController).gameObject.layer != LayerMask.NameToLayer("EnemyUnit") && ((Component) unitController).gameObject.layer != LayerMask.NameToLayer("EnemyUnitDefence"))
          return;
        // For example, max HP 80 at 0.01 adds 0.8 per kill. The first kill heals nothing; the
        // second reaches 1.6, heals 1 and keeps 0.6.
        this._inernalHP += (float) this.Parent.UC.HPMAX * this._hprecovery;
        if ((double) this._inernalHP < 1.0)
          return;
        int heal = (int) this._inernalHP;
        this.Parent.UC.CurrentHP += heal;
        this._inernalHP -= (float) heal;
      }
      catch
      {
      }
    }
  }
}
