/*
 * Shows a trail on rolls while the buff is active. BeginRoll spawns a new trail particle bound to
 * the owner's transform, and EndRoll stops the most recent one. OnBuffEnd stops any running trail
 * before unsubscribing, so removing the buff mid-roll does not leave the trail playing.
 */
using System;
using UnityEngine;

namespace SeldaVan
{
  public class BuffRollTrail_Handler : WeaponBuffProperties<BuffRollTrail>
  {
    private NorviLor.TrailParticle sfx;

    protected override void OnAwake()
    {
      this.MaxBuffCount = 1;
    }

    protected override void OnBuffStart()
    {
      Mivador.Share<Mivador.MessageCenter>.shared.Register("BeginRoll", new Action<object, object>(this.BeginRoll));
      Mivador.Share<Mivador.MessageCenter>.shared.Register("EndRoll", new Action<object, object>(this.EndRoll));
    }

    protected override void OnBuffEnd()
    {
      // Calls EndRoll with null payloads; EndRoll ignores its arguments, so this only stops the
      // current trail.
      this.EndRoll((object) null, (object) null);
      Mivador.Share<Mivador.MessageCenter>.shared.UnRegister("BeginRoll", new Action<object, object>(this.BeginRoll));
      Mivador.Share<Mivador.MessageCenter>.shared.UnRegister("EndRoll", new Action<object, object>(this.EndRoll));
    }

    private void BeginRoll(object w, object l)
    {
      // Each roll replaces sfx with a new instance, so EndRoll stops only the latest trail.
      this.sfx = (NorviLor.TrailParticle) UnityEngine.Object.Instantiate((UnityEngine.Object) this._data.Prefab);
      this.sfx.Init(((Component) this.Owner.UC).transform);
    }

    private void EndRoll(object w, object l)
    {
      if (!((UnityEngine.Object) this.sfx != (UnityEngine.Object) null))
        return;
      this.sfx.Stop();
    }
  }
}
