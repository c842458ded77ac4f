/*
 * Guards a unit against bursts of heavy damage. Around each hit message aimed at this unit it
 * records (time, HP) samples, keeping only a falling HP history: a sample at equal HP replaces the
 * last one, and healing restarts the list. After a hit, samples older than Duration are dropped.
 * If HP fell by at least HPDelta within that window, the attacker is knocked back, the unit's hit
 * collider moves to the Ground layer, the history is cleared and a FallDown AI message is posted.
 */
using System.Collections;
using System.Collections.Generic;
using SeldaVan;
using UnityEngine;
using Mivador;
using SCB;
using SCBUtility;

public class UnitProtection : MonoBehaviour
{
  public GameObject UnitDefenceCollider;
  public float Duration = 1f;
  public int HPDelta = 80;
  public float ProtectDuration = 1f;

  List<UnitProtectionItem> _listRecord = new List<UnitProtectionItem>();
  UnitController _uc;
  UnitBehaviorTreeMsgCenter _msgCenter;

  void Awake()
  {
    // Registering lets the OnMessage methods receive broadcasts; OnDestroy undoes it.
    Share<MessageCenter>.shared.Register(this, true);
    _uc = GetComponent<UnitController>();
    _msgCenter = GetComponent<UnitBehaviorTreeMsgCenter>();
  }

  void OnDestroy()
  {
    Share<MessageCenter>.shared.UnRegister(this);
  }

  [OnMessage("UnitAWillBeatUnitB")]
  void OnPreHit(object source, object target)
  {
    if (!_uc.Equals(target)) { return; }

    UnitProtectionItem tmpItem = new UnitProtectionItem()
    {
      Time = Time.time,
      HP = _uc.CurrentHP
    };
    if (_listRecord.Count == 0)
    {
      _listRecord.Add(tmpItem);
      return;
    }

    if (_listRecord[_listRecord.Count - 1].HP == tmpItem.HP)
    {
      _listRecord[_listRecord.Count - 1] = tmpItem;
    }
    else if (_listRecord[_listRecord.Count - 1].HP < tmpItem.HP)
    {
      // HP rose since the last sample, so the history restarts.
      _listRecord.Clear();
      _listRecord.Add(tmpItem);
    }
  }

  [OnMessage("UnitABeatUnitB")]
  void OnPostHit(object param, object target)
  {
    UnitController source = (param as UnitDamageParam).Source;
    if (!_uc.Equals(target))
    {
      return;
    }

    UnitProtectionItem huurtResult = new UnitProtectionItem()
    {
      Time = Time.time,
      HP = _uc.CurrentHP,
    };

    if (_listRecord.Count == 0)
    {
      _listRecord.Add(huurtResult);
      return;
    }

    if (_listRecord[_listRecord.Count - 1].HP == huurtResult.HP)   //存储历史血量最新一条相等的时候替换掉，血量变化的时候不管替不替换时间一直往后跑
    {
      _listRecord[_listRecord.Count - 1] = huurtResult;
      return;
    }
    else if (_listRecord[_listRecord.Count - 1].HP < huurtResult.HP)    //回血了，重置历史数据
    {
      _listRecord.Clear();
      _listRecord.Add(huurtResult);
      return;
    }

    _listRecord.Add(huurtResult);

    int lastIndex = _listRecord.Count - 1;
    int lastMaxHP = 0;
    float nowTime = Time.time;
    //删除超过Duration的记录
    for (int i = lastIndex - 1; i >= 0; --i)
    {
      var data = _listRecord[i];
      var delta = nowTime - data.Time;

      if (delta > this.Duration)
      {
        _listRecord.RemoveAt(i);
      }
      else
      {
        lastMaxHP = data.HP;
      }
    }
    //结果
    var result = lastMaxHP - _listRecord[_listRecord.Count - 1].HP;

    //保护
    if (_listRecord.Count > 0 && result >= HPDelta)
    {
      if (source != null && source.gameObject != null)
      {
        KnockBack(source);
      }
      var unitHit = _uc.GetComponentInChildren<UnitHit>();
      if (unitHit)
      {
        unitHit.gameObject.layer = LayerMask.NameToLayer("Ground");
      }
      _listRecord.Clear();

      StartCoroutine(CoProtectPlayer());
    }
  }

  private IEnumerator CoProtectPlayer()
  {
    _msgCenter.PostAIMessage("FallDown");
    yield break;
  }

  private void KnockBack(UnitController other)
  {
    // Only the attacker's horizontal side is kept. The unit turns to face the attacker, and its
    // movement direction is set to -1 or 1 on x.
    Vector2 othrToUCVct = other.transform.position - _uc.transform.position;
    othrToUCVct.y = 0;
    othrToUCVct.x = othrToUCVct.x < 0 ? -1 : 1;
    if (othrToUCVct != Vector2.zero
      && _uc.ActionMgr != null
      && _uc.ActionMgr.ActiveActionCategory != null)
    {
      _uc.Orientation = UnitUtility.Direction2UnitOrientation(othrToUCVct, _uc.ActionMgr.ActiveActionCategory.D2O);
      _uc.UnitMovementDirection = othrToUCVct.normalized;
    }

    if (_uc.Items != null)
    {
      _uc.Items.ConsumeBtnCancel();
    }
    KnockBackUnit.KnockBack(other.gameObject, _uc, 1.5f, 0.1f, false);
  }

  private class UnitProtectionItem
  {
    public float Time;
    public int HP;
  }
}
