/*
 * Hammer skill handler that arms itself when an EndRoll message names its own unit. On the next
 * damage calculation it disarms and tries to apply a timed debuff to the target. The debuff is a
 * BuffPeriodicDamage_Handler built from the data's type, duration and per-second damage, with at
 * most one stack. The hit's own damage is unchanged.
 */
using UnityEngine;

namespace SeldaVan
{
  public class BuffHammerRaid_Handler : WeaponBuffProperties<BuffHammerRaid>
  {
    /// <summary>
    /// Set by the EndRoll message and cleared by the first damage calculation after it.
    /// </summary>
    private bool _PlayerRoll;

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
        return "奇袭之锤";
      }
    }

    public override string Description
    {
      get
      {
        return this.DescFormat(this.DescKey(new int?()));
      }
    }

    protected override float OnCalDamage(UnitController owner, UnitController target, float orgDamage)
    {
      // The first hit after a roll uses up the flag, whether or not the debuff is then applied.
      if (!this._PlayerRoll)
        return 0.0f;
      this._PlayerRoll = false;
      // A result of 0 from HasBuffType lets the debuff through; a target that already has a buff
      // of this.BuffType gets no new one from this hit.
      if ((Object) target != (Object) null && (Object) target.TheBuffMgr != (Object) null && target.TheBuffMgr.HasBuffType(this.BuffType) == 0)
      {
        BuffPeriodicDamage_Handler periodicDamageHandler = new BuffPeriodicDamage_Handler();
        // With a 1-second interval, DamagePerSecond is dealt once per tick for Duration seconds;
        // the default of 0 makes the debuff a pure status.
        periodicDamageHandler.Damage = this._data.DamagePerSecond;
        periodicDamageHandler.DamageInterval = 1f;
        periodicDamageHandler.Duration = this._data.Duration;
        periodicDamageHandler.Target = IBuffTargetEnum.TARGET;
        periodicDamageHandler.MaxBuffCount = 1;
        periodicDamageHandler.BuffType = this._data.BuffType;
        target.TheBuffMgr.AddBuff((BuffProperties) periodicDamageHandler);
      }
      return 0.0f;
    }

    protected override void OnBuffStart()
    {
    }

    protected override void OnBuffEnd()
    {
    }

    [Mivador.OnMessage("EndRoll")]
    private void OnMsgAtk(object w, object l)
    {
      try
      {
        // The payload must be a boxed int instance ID. Rolls by other units leave the flag
        // untouched, and any other payload type throws and is swallowed.
        if (this.Parent.UC.UnitInstanceID != (int) w)
          return;
        this._PlayerRoll = true;
      }
      catch
      {
      }
    }
  }
}
