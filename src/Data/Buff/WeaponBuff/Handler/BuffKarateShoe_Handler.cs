/*
 * Karate-shoe handler that scales damage by how far the current karate move has travelled, but
 * only after the first attack of a combo. Attack-index messages are subscribed only while the buff
 * runs; they cache the last index so Critical is true on the second attack. OnCalDamage reads the
 * index from the owner's unit property instead.
 */
using System;
using UnityEngine;

namespace SeldaVan
{
  public class BuffKarateShoe_Handler : WeaponBuffProperties<BuffKarateShoe>
  {
    private int _lastAttackIndex;

    protected override void OnBuffStart()
    {
      // Register and UnRegister each build their own delegate from the same method. Removal
      // therefore depends on delegate equality, which compares the target object and the method.
      Mivador.Share<Mivador.MessageCenter>.shared.Register("PLAYER_ATTACK_INDEX", new Action<object, object>(this.OnMsgAtk));
    }

    protected override void OnBuffEnd()
    {
      Mivador.Share<Mivador.MessageCenter>.shared.UnRegister("PLAYER_ATTACK_INDEX", new Action<object, object>(this.OnMsgAtk));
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
        return IBuffCalSource.BASIC;
      }
    }

    protected override float OnCalDamage(UnitController owner, UnitController target, float orgDamage)
    {
      // An index of 1 or less, or an action that is not a karate action, gives 0.
      if (Mathf.RoundToInt(owner.GetUnitProperty("PLAYER_ATTACK_INDEX", 0.0f)) > 1)
      {
        PlayerKarateActionGroup activeActionCategory;
        if ((activeActionCategory = (object) owner.ActionMgr.ActiveActionCategory as PlayerKarateActionGroup) != null)
        {
          owner.SetUnitProperty("CriticalAttack", Time.frameCount);
          // Mathf.Lerp clamps the ratio to 0–1. With bounds 0.5 and 2, a move of 3 out of 6 gives
          // 1.25, and a move that never started gives 0.5.
          return Mathf.Lerp(this._data.MultiplierMin, this._data.MultiplierMax, activeActionCategory.MoveDistance / activeActionCategory.MaxDistance);
        }
      }
      return 0.0f;
    }

    [Mivador.OnMessage("PLAYER_ATTACK_INDEX")]
    private void OnMsgAtk(object w, object l)
    {
      try
      {
        // A non-int payload throws on unboxing and is ignored, so the previous index stays.
        this._lastAttackIndex = (int) w;
      }
      catch
      {
      }
    }

    public override bool Critical
    {
      get
      {
        return this._lastAttackIndex == 2;
      }
    }
  }
}
