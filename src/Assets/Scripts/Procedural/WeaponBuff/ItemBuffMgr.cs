/*
 * Attaches the weapon buffs of a held item to its owner's buff manager. Start hooks each buff to
 * UC's manager, picks it up and starts it. OnDestroy reverses this, ending each buff before
 * dropping it off.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SeldaVan {
    public class ItemBuffMgr : MonoBehaviour {
        [HideInInspector]
        public UnitController UC;
        [HideInInspector]
        public UnitController TargetUC;

        public List<BuffDataMonobehaviour> WeaponBuffs = new List<BuffDataMonobehaviour>();
        public List<BuffDataMonobehaviour> UnitBuffs = new List<BuffDataMonobehaviour>();

        void Start() {
            foreach (var buf in WeaponBuffs) {
                buf.Buff.Parent = UC.TheBuffMgr;
                buf.Buff.OnPickUp ();
                buf.Buff.StartBuff ();
            }
        }

        void OnDestroy() {
            foreach (var buf in WeaponBuffs) {
                buf.Buff.Parent = UC.TheBuffMgr;
                buf.Buff.EndBuff ();
                buf.Buff.OnDropOff ();
            }
        }
    }
}
