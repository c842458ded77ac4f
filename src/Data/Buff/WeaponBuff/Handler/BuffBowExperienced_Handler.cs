/*
 * Bow skill handler that gives its own unit a stacking attack-speed buff each time that unit kills
 * something. OnInitGrade rolls the speed fraction and the duration, and sets the stack cap from
 * the data. The kill message handler copies those stored values into a new
 * BuffPeriodicIncreaseAtkSpeed_Handler, so grade initialisation must happen before kills have a
 * meaningful effect.
 */
using UnityEngine;

namespace SeldaVan
{
  public class BuffBowExperienced_Handler : WeaponBuffProperties<BuffBowExperienced>
  {
    private float atkSpeedPercent;
    private float buffDuration;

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
      this.atkSpeedPercent = this.RandomRange(this._data.AtkSpeedPercentMin, this._data.AtkSpeedPercentMax);
      this.buffDuration = this.RandomRange(this._data.DurationMin, this._data.DurationMax);
      // The stack cap goes into this handler's MaxBuffCount, and each spawned speed buff receives
      // it.
      this.MaxBuffCount = this._data.StackCount;
      base.OnInitGrade(grade);
    }

    public override string Name
    {
      get
      {
        return "娴熟者弓箭";
      }
    }

    public override string Description
    {
      get
      {
        // The speed fraction appears as a percent (0.1 shows as 10), followed by the duration and
        // the stack cap.
        return string.Format(this.DescFormat(this.DescKey(new int?())), (object) (this.atkSpeedPercent * 100f), (object) this.buffDuration, (object) this.MaxBuffCount);
      }
    }

    protected override void OnBuffStart()
    {
    }

    protected override void OnBuffEnd()
    {
    }

    [Mivador.OnMessage("UnitAKillUnitB")]
    private void OnMsgAtk(object w, object l)
    {
      try
      {
        UnitDamageParam unitDamageParam = w as UnitDamageParam;
        // Kills by other units are ignored. If w is not a UnitDamageParam, the cast gives null and
        // the Source access throws, which the empty catch swallows.
        if ((Object) this.Parent.UC != (Object) unitDamageParam.Source)
          return;
        // A new buff object is built per kill, so each kill can add its own stack up to
        // MaxBuffCount.
        BuffPeriodicIncreaseAtkSpeed_Handler speedHandler = new BuffPeriodicIncreaseAtkSpeed_Handler();
        speedHandler.Target = IBuffTargetEnum.OWNER;
        speedHandler.Owner = this.Owner;
        speedHandler.atkSpeedPercent = this.atkSpeedPercent;
        speedHandler.Damage = 0.0f;
        speedHandler.Duration = this.buffDuration;
        speedHandler.MaxBuffCount = this.MaxBuffCount;
        speedHandler.DamageInterval = 1f;
        this.Parent.UC.TheBuffMgr.AddBuff((BuffProperties) speedHandler);
      }
      catch
      {
      }
    }
  }
}
