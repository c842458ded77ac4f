/*
 * Hand-sword skill handler that gives its own unit a stacking damage buff on each kill.
 * OnInitGrade stores the rolled bonus, the duration and the stack cap in this handler's Damage,
 * Duration and MaxBuffCount. The kill message handler copies those values into a new
 * BuffPeriodicIncreaseAtk_Handler.
 */
using UnityEngine;

namespace SeldaVan
{
  public class BuffHandSwordZealot_Handler : WeaponBuffProperties<BuffHandSwordZealot>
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
      // The rolled fraction is kept in the handler's own Damage field, which the kill handler
      // passes to each spawned buff.
      this.Damage = this.RandomRange(this._data.DamagePercentMin, this._data.DamagePercentMax);
      this.Duration = this.RandomRange(this._data.DurationMin, this._data.DurationMax);
      this.MaxBuffCount = this._data.StackCount;
    }

    public override string Name
    {
      get
      {
        return "狂热者";
      }
    }

    public override string Description
    {
      get
      {
        // Damage is passed as the stored fraction. Duration uses the 0.## format, so 15 shows as
        // "15" and 12.5 as "12.5".
        return string.Format(this.DescFormat(this.DescKey(new int?())), (object) this.Damage, (object) string.Format("{0:0.##}", (object) this.Duration), (object) this.MaxBuffCount);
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
        // Only kills whose Source is this unit count; a null or wrong-typed payload throws and is
        // swallowed by the catch.
        if ((Object) this.Parent.UC != (Object) unitDamageParam.Source)
          return;
        // A new buff is built per kill, so stacks build up to MaxBuffCount.
        this.Parent.UC.TheBuffMgr.AddBuff((BuffProperties) new BuffPeriodicIncreaseAtk_Handler()
        {
          Target = IBuffTargetEnum.OWNER,
          Owner = this.Owner,
          Damage = this.Damage,
          Duration = this.Duration,
          MaxBuffCount = this.MaxBuffCount,
          DamageInterval = 1f
        });
      }
      catch
      {
      }
    }
  }
}
