/*
 * Debug overlay that rewrites a Text every frame once the network is connected. It shows the local
 * player's HP, weapon damage, damage, attack-speed and move-speed multipliers, behavior tree speed
 * variables, movement direction, stick input and any extra lines placed in Dict. The
 * UnitController and its first behavior tree are looked up lazily and cached in _uc and _bt, so
 * the lookups repeat only until they succeed.
 */
using Mivador;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
public class PlayerPropertiesDebug : CurrentBaseT<PlayerPropertiesDebug>
{
    /// <summary>
    /// Extra lines appended after the built-in stats. Only the values are printed, one per line, in
    /// dictionary enumeration order; the keys are never shown.
    /// </summary>
    public Dictionary<string, string> Dict = new Dictionary<string, string>();
    public Text TheText;
    SeldaVan.UnitController _uc;
    BehaviorTree _bt;
    void Start()
    {
        // Falls back to a child Text. Without one the component removes itself, because Update
        // would have nowhere to write.
        if (TheText == null) TheText = GetComponentInChildren<Text>();
        if (TheText == null)
        {
            Destroy(this);
            return;
        }
    }
    void Update()
    {
        if (_uc == null)
        {
            // Any exception from the lookup is swallowed, so _uc stays null and the lookup is
            // retried next frame.
            try
            {
                if (!Singleton<GameNetWorkMgr>.shared.IsConnected) return;
                var go = Singleton<UnitSpawn.UnitMgr>.shared.GetUnit(Singleton<GameNetWorkMgr>.shared.ClientIndex);
                _uc = go.GetComponentInChildren<SeldaVan.UnitController>();
            }
            catch {}
            if (_uc == null) return;
        }
        string s = "";
        s += string.Format("HP {0}/{1}", _uc.CurrentHP, _uc.HPMAX);
        var weapon = _uc.Weapons.CurWeapon() as NorviLor.WeaponBase;
        s += string.Format("\n 原始攻击力 {0} - {1}", weapon.DamageMin, weapon.DamageMax);
        // The property is stored as a bonus, so 1 is added to make a multiplier: a bonus of 0.25
        // gives 1.25, shown as 125 %.
        float ibd = _uc.GetUnitProperty("IncreaseBaseDamage", 0) + 1;
        s += string.Format("\n 攻击力系数 {0}", string.Format("{0:0.##} %", ibd * 100));
        s += (_uc.Weapons.CurWeapon() as NorviLor.WeaponBase).DebugInfo;
        float ias = _uc.GetUnitProperty("IncreaseAttackSpeed", 0) + 1;
        s += string.Format("\n 攻击速度系数 {0}", string.Format("{0:0.##} %", ias * 100));
        float cms = _uc.GetUnitProperty("IncreaseMoveSpeed", 0) + 1;
        s += string.Format("\n 移动速度 {0}", string.Format("{0:0.##} %", cms * 100));
        if (_bt == null)
        {
            // Only the first AI controller is inspected; if the list is empty, the lookup repeats
            // next frame.
            var bts = _uc.GetComponent<SeldaVan.UnitBehaviorTreeMsgCenter>().AIControllers;
            if (bts != null && bts.Count > 0)
                _bt = bts[0];
        }
        if(_bt != null)
        {
            var initSpeed = _bt.GetVariable("InitSpeed");
            var curSpeed = _bt.GetVariable("CurSpeed");
            if(initSpeed != null) s += string.Format("\n initSpeed {0}", (float)initSpeed.GetValue());
            if(curSpeed != null) s += string.Format("\n curSpeed {0}", (float)curSpeed.GetValue());
        }
        s += string.Format("\n 移动方向 {0} <> {1}", string.Format("{0:0.####}", _uc.UnitMovementDirection.x), string.Format("{0:0.####}", _uc.UnitMovementDirection.y));
        s += string.Format("\n 手柄输入 {0} <> {1}", string.Format("{0:0.####}", Singleton<SCBInput.InputMgr>.shared.Horizontal), string.Format("{0:0.####}", Singleton<SCBInput.InputMgr>.shared.Vertical));

        foreach (var kv in Dict)
        {
            s += string.Format("\n{0}", kv.Value);
        }
        TheText.text = s;
    }
}
