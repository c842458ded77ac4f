/*
 * Each record type builds one floating label at the unit's BuffMgr.FollowPos on the world-space
 * canvas. HpDamageUI turns damage, extra or cleave damage, coin, barrel and heal messages into
 * records and pushes them onto a per-unit stack. A single coroutine per unit pops one record per
 * frame, so the newest pending label is shown first. The unit's entry is removed once the unit is
 * destroyed.
 */
using System;
using Mivador;
using SCB;
using UnityEngine.UI;
using UnityEngine;

using System.Collections.Generic;
using System.Collections;


namespace SeldaVan
{
public class AddHpRecord : IUnitUiRecord
{
  public GameObject Prefab { get; set; }
  
  public int Value;
  public void CreateUI(UnitController uc)
  {
     // Reuses a cached object keyed by the prefab name. BarrelRecord instantiates a fresh one
     // instead.
     var obj = CurrentBaseT<WorldSpaceCanvas>.current.GetCachedObject(Prefab.name);
    obj.transform.SetParent(CurrentBaseT<WorldSpaceCanvas>.current.transform);
    obj.transform.position = uc.TheBuffMgr.FollowPos;
    obj.transform.localScale = Vector3.one * 0.006f;
    obj.GetComponentInChildren<Text>().text = string.Format("{0}",this.Value);
  }
}

public class DamageRecord : IUnitUiRecord
{
  public GameObject Prefab { get; set; }
  
  public int Value;
  public bool Heavy;

  public BuffMgr.BuffEnum Buff;
  
  public void CreateUI( UnitController uc)
  {

    var obj = CurrentBaseT<WorldSpaceCanvas>.current.GetCachedObject(Prefab.name);
    obj.transform.SetParent(CurrentBaseT<WorldSpaceCanvas>.current.transform);
    obj.transform.position = uc.TheBuffMgr.FollowPos;
    // Value is clamped to 50–100 and mapped linearly to a scale of 1–2. For example, 75 gives 1.5
    // × 0.006 = 0.009; 50 or less gives 0.006, and 100 or more gives 0.012.
    var val = Mathf.Clamp(Value, 50, 100);
    var scale = Mathf.Lerp(1, 2, (val - 50) / 50f);
    obj.transform.localScale = Vector3.one * scale * 0.006f;
    string formatString;
    // Heavy hits are raised 0.2 and shown without colour. Normal hits get the buff colour. The
    // background is white for player units and transparent for others, and the outline is white
    // for players and black for others.
    if (this.Heavy)
    {
      obj.transform.position += Vector3.up* 0.2f;
      formatString = string.Format("{0}",this.Value);

    }
    else
    {
      var player = uc.gameObject.layer == LayerMask.NameToLayer("PlayerUnit");
      var hexString = this.GetBuffColor(Buff);
      obj.GetComponentInChildren<Image>().color = player? Color.white: new Color(1,1,1,0);
      var uiOutline = obj.GetComponentInChildren<Outline>();
      if (uiOutline)
      {
        uiOutline.effectColor = player ? Color.white : Color.black;
      }
    
      formatString = string.Format("<color=#{1}>{0}</color>",this.Value,hexString);
      
    } 
   
    obj.GetComponentInChildren<Text>().text = formatString;
    

  }

  /// <summary>
  /// Returns an RGB hex string without '#', which is why the callers add it. Buffs other than these
  /// four stay white.
  /// </summary>
  private string GetBuffColor(BuffMgr.BuffEnum buff)
  {
    Color buffColor = Color.white;
    switch (buff)
    {
      
      case BuffMgr.BuffEnum.BLEED:
        buffColor = new Color(0.7294118f, 0.0627451f, 0.08627451f);
        break;
      case BuffMgr.BuffEnum.POISON:
        buffColor = new Color(0.5843138f, 0.1764706f, 0.9529412f);
        break;
      case BuffMgr.BuffEnum.FIRE:
        buffColor = new Color(0.9529412f, 0.5254902f, 0.1294118f);
        break;
      case BuffMgr.BuffEnum.ICE:
        buffColor = new Color(0.2039216f, 0.8039216f, 0.9529412f);
        break;
    }

    return ColorUtility.ToHtmlStringRGB(buffColor);
  }
}

public class CoinRecord : IUnitUiRecord
{
  public GameObject Prefab { get; set; }
  
  public int Value;
  public void CreateUI(UnitController uc)
  {
    
    var obj = CurrentBaseT<WorldSpaceCanvas>.current.GetCachedObject(Prefab.name);
    obj.transform.SetParent(CurrentBaseT<WorldSpaceCanvas>.current.transform);
    obj.transform.position = uc.TheBuffMgr.FollowPos;
    obj.transform.localScale = Vector3.one * 0.006f;
    obj.GetComponentInChildren<Text>().text = string.Format("+ {0}",this.Value);
  }
}
public class BarrelRecord : IUnitUiRecord
{
  public GameObject Prefab { get; set; }
  
  public int Score { get; set; } 
  
  public string Color{ get; set; } 
  public void CreateUI(UnitController uc)
  {
    var obj = UnityEngine.Object.Instantiate(Prefab);
    obj.transform.SetParent(CurrentBaseT<WorldSpaceCanvas>.current.transform);
    obj.transform.position = uc.TheBuffMgr.FollowPos;
    obj.transform.localScale = Vector3.one * 0.01f;
    obj.GetComponentInChildren<Text>().text = string.Format("<color=#{1}>+ {0}</color>",this.Score,this.Color);
  }
}
public class HpDamageUI : MonoBehaviour
{
  [SerializeField] private GameObject prefabNormalDamage;

  [SerializeField] private GameObject prefabHeavyDamage;
  [SerializeField] private GameObject prefabAddHp;
  [SerializeField] private GameObject prefabCoin;

  Dictionary<UnitController, Stack<IUnitUiRecord>> unitDamageMap;
  
  void Awake()
  {
    // The [OnMessage] methods below are the handlers for this registration. OnDestroy unregisters.
    Share<MessageCenter>.shared.Register(this, true );
    unitDamageMap = new Dictionary<UnitController, Stack<IUnitUiRecord>>();
  }

  void OnDestroy()
  {
    Share<MessageCenter>.shared.UnRegister(this,false);
  }

  [OnMessage("UnitABeatUnitB")]
  private void OnUnitBeatOther(object w, object l)
  {
    var defender = l as UnitController;
    var param = w as UnitDamageParam;

    // This message carries the damage parameters first and the defender second, the reverse of the
    // extra and cleave messages. Zero damage and units with ShowHPLoss off produce no label.
    if(!defender.ShowHPLoss|| param.Damage == 0) 
      return;

    ShowUI(defender,new DamageRecord{Value = param.Damage, Heavy = param.Extra, Buff = param.Buff,Prefab = param.Extra? prefabHeavyDamage : prefabNormalDamage });
  }

  [OnMessage("DEAL_EXTRA_DAMAGE")]
  private void OnExtraDamage(object w, object l)
  {
    var defender = w as UnitController;
    var record = l as DamageRecord;
    if(!defender.ShowHPLoss) 
      return;
    // The heavy prefab is forced here, while the sender's Heavy flag still decides the layout in
    // CreateUI.
    record.Prefab = this.prefabHeavyDamage;
    ShowUI(defender,record);
  }
  
  [OnMessage("DEAL_CLEAVE_DAMAGE")]
  private void OnCleaveDamage(object w, object l)
  {
    var defender = w as UnitController;
    var record = l as DamageRecord;

    if(!defender.ShowHPLoss) 
      return;
    
    record.Prefab =  record.Heavy? prefabHeavyDamage: prefabNormalDamage;
    ShowUI(defender,record);
  }

  [OnMessage("PlayerPickupCoin")]
  private void OnPickCoin(object w, object l)
  {
   
    UnitController unit = w as UnitController;
    var record = l as CoinRecord;
    
    // The sender builds the coin record, and only the prefab is filled in here. No ShowHPLoss
    // check applies.
    record.Prefab = prefabCoin;
    
    
    ShowUI(unit,record);

  }
  [OnMessage("UnitBreakBarrel")]
  private void OnBarrelBroken(object w, object l)
  {
    UnitController unit = w as UnitController;
    Tuple<string, int> scoreTuple = l as Tuple<string, int>;
    // The tuple holds the hex colour and then the score. Barrels reuse the normal damage prefab.
    var record = new BarrelRecord{Color=scoreTuple.Item1,Score=scoreTuple.Item2, Prefab = prefabNormalDamage };
    ShowUI(unit,record);

  }

  [OnMessage("PLAYER_RECOVER_HP")]
  private void OnRecoverHp(object w, object l)
  {
    var unit = w as UnitController;
    var val = (int)l;
    
    // The absolute value means a negative amount still shows as a positive heal.
    ShowUI(unit,new AddHpRecord{Value = Mathf.Abs(val), Prefab = prefabAddHp});
  }
  

  
  /// <summary>
  /// Only the first record for a unit creates its stack and starts its coroutine. Later records are
  /// just pushed, so each unit has one coroutine.
  /// </summary>
  private void ShowUI(UnitController unit, IUnitUiRecord record)
  {
    
    var tempFirstShowUI = false;
    if (!unitDamageMap.ContainsKey(unit))
    {
      tempFirstShowUI = true;
      unitDamageMap.Add(unit, new Stack<IUnitUiRecord>());
    }

    unitDamageMap[unit].Push(record);
    if (tempFirstShowUI)
    {
      StartCoroutine(CoShowUI(unit));
    }

  }

  /// <summary>
  /// Runs until the unit is destroyed, then drops any records still on the stack along with the map
  /// entry.
  /// </summary>
  private IEnumerator CoShowUI(UnitController unit)
  {
    var stack = unitDamageMap[unit];
    while (unit)
    {
      if (stack.Count > 0)
      {
        var record = stack.Pop();
        record.CreateUI( unit);
        yield return null;

      }
      else
      {
        yield return null;
      }
      
    }
    
    unitDamageMap.Remove(unit);
  }

}
}
