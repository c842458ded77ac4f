/*
 * Sword skill handler that makes the combo hit at the data's LastAttackIndex a multiplied,
 * critical hit. It caches the latest attack index from messages and compares it with the data
 * through Critical. On a match, OnCalDamage returns TimesOfDamage minus 1 and stamps
 * CriticalAttack with the frame number. For single-hand swords, OnInitGrade replaces the data's
 * TimesOfDamage with a ratio read from the database for the weapon's grade.
 */
using System;
using UnityEngine;

namespace SeldaVan
{
  public class BuffSkilledSingleHandSword_Handler : WeaponBuffProperties<BuffSkilledSingleHandSword>
  {
    /// <summary>
    /// Starting at -1 keeps Critical false until the first index arrives, as long as
    /// LastAttackIndex is 1 or more.
    /// </summary>
    private int _lastAttackIndex = -1;

    public override bool Critical
    {
      get
      {
        // LastAttackIndex is a float field, so the comparison is approximate; index 3 matches 3.0.
        return Mathf.Approximately((float) this._lastAttackIndex, this._data.LastAttackIndex);
      }
    }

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
      NorviLor.IWeapon component = ((Component) this._data).GetComponent<NorviLor.IWeapon>();
      // Weapons of any other category, or no weapon at all, keep the inspector value.
      if (component == null || !component.CategoryName.Equals("SingleHandSword"))
        return;
      // The grade is clamped to 1–10, and the enum's name rather than its number is written into
      // the query string.
      int clampedGrade = Mathf.Clamp((int) component.Grade, 1, 10);
      string key = string.Format("select ratio from third_attack_ratio where grade = '{0}'", (object) (NorviLor.WeaponGradeEnum) clampedGrade);
      // Without an active database, the data's own TimesOfDamage stays in use.
      if (DbUtil.active == null)
        return;
      DbUtil.active.Read(key, (Action<System.Data.Common.DbDataReader>) (reader =>
      {
        // The callback writes into the shared data component, so anything reading this _data sees
        // the ratio from the database.
        this._data.TimesOfDamage = (float) reader.GetDouble(0);
      }));
    }

    public override string Name
    {
      get
      {
        return "技巧者短剑";
      }
    }

    public override string Description
    {
      get
      {
        return string.Format(this.DescFormat(this.DescKey(new int?())), (object) this._data.TimesOfDamage.ToString());
      }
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
      float bonus = 0.0f;
      if (this.Critical)
      {
        // A ratio of 3 returns 2; ratios below 1 are floored to 0.
        bonus = Mathf.Max(0.0f, this._data.TimesOfDamage - 1f);
        owner.SetUnitProperty("CriticalAttack", Time.frameCount);
      }
      return bonus;
    }

    protected override void OnBuffStart()
    {
    }

    protected override void OnBuffEnd()
    {
    }

    [Mivador.OnMessage("PLAYER_ATTACK_INDEX")]
    private void OnMsgAtk(object w, object l)
    {
      try
      {
        // A non-int payload throws on unboxing and is ignored, so the previous index stays.
        this._lastAttackIndex = (int) w;
      }
      catch (Exception ex)
      {
      }
    }
  }
}
