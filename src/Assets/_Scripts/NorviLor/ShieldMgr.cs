/*
 * Keeps a unit's shields in a list ordered by Duration, longest first, and spends them in that
 * order when damage comes in. Shields leave the list when a hit empties them, when they expire in
 * Update, or when AddShield replaces them. When the list empties, the Shield buff visual fades or
 * breaks and TOGGLE_SHIELD false goes out, and the next added shield brings back the visual and
 * TOGGLE_SHIELD true.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Mivador;
using BehaviorDesigner.Runtime;
using SeldaVan;

namespace NorviLor
{
    public class ShieldMgr : MonoBehaviour
    {
        protected List<IShield> _shields = new List<IShield>();
        private UnitController _uc;

        enum RemoveType
        {
            Fade = 0,
            Break = 1,
        }

        private void Awake()
        {
            _uc = GetComponent<UnitController>();
        }

        public int Block(int damage)
        {
            int originDamage = damage;
            int shields = _shields.Count;
            // Each shield absorbs what it can, and a shield that lets damage through is removed
            // with the break effect. For example, shields of 30 and 20 against a hit of 40: the
            // first empties and is removed, and the second drops to 10.
            while (_shields.Count > 0) {
                damage = _shields[0].Block(damage);
                if (damage <= 0) {
                    break;
                }

                RemoveShield(_shields[0], true);
            }

            var effect = _uc.TheBuffMgr.GetBuffVisualEffect("Shield");
            // When any damage was absorbed, the Shield visual's behaviour tree restarts with Index
            // 2 once no shield remains and with Index 1 otherwise; any exception here is
            // swallowed.
            if (originDamage != damage) {                
                if (effect != null) {
                    try {
                        var bt = effect.GetComponent<BehaviorTree>();
                        bt.enabled = false;
                        effect.GetComponent<BehaviorTree>().GetVariable("Index").SetValue(_shields.Count == 0 ? 2 : 1);
                        bt.enabled = true;
                        bt.Start();
                    }
                    catch {                    
                    }
                }
            }

            // Whenever a shield existed at entry, the caller sees 0 damage even if some went past
            // the shields; with no shields, the damage passes unchanged.
            if (shields > 0) {
                return 0;
            }

            return damage;
        }

        public void AddShield(IShield shield)
        {
            // An existing shield with the same ID is replaced; if it was the only one, the visual
            // fades out and is added back below.
            RemoveShield(shield.ID, false);
            _AddShield(shield);
            if (!_uc.TheBuffMgr.HasBuffVisualEffect("Shield")) {                
                _uc.TheBuffMgr.AddBuffVisualEffect("Shield");
                MessageCenter.shared.SendMessage("TOGGLE_SHIELD", true);
            }
        }

        protected void _AddShield(IShield shield)
        {
            int insertIndex = 0;
            for (int i = 0; i < _shields.Count; ++i) {
                // Inserts before the first shorter-lived shield and after equal ones, so adding 5
                // to durations 10, 5, 3 gives 10, 5, 5, 3.
                if (shield.Duration > _shields[i].Duration) {
                    break;
                }

                ++insertIndex;
            }

            _shields.Insert(insertIndex, shield);
        }

        public void RemoveShield(string shieldID, bool removeVisualEffect = true)
        {
            // Only the first shield with that ID is removed.
            int index = _shields.FindIndex(e => e.ID == shieldID);
            if (index < 0 || index >= _shields.Count) {
                return;
            }

            _shields.RemoveAt(index);
            if (_shields.Count == 0) {
                RemoveBuffVisualEffect(removeVisualEffect ? RemoveType.Break : RemoveType.Fade);
            }
        }

        public void RemoveShield(IShield shield, bool removeVisualEffect = true)
        {
            if (shield == null) {
                return;
            }

            _shields.Remove(shield);
            if (_shields.Count == 0) {
                RemoveBuffVisualEffect(removeVisualEffect ? RemoveType.Break : RemoveType.Fade);
            }
        }

        public void RemoveAllShield()
        {
            _shields.Clear();
            RemoveBuffVisualEffect(RemoveType.Fade);
        }

        private void RemoveBuffVisualEffect(RemoveType removeType)
        {
            if (_shields.Count == 0) {
                var effect = _uc.TheBuffMgr.GetBuffVisualEffect("Shield");
                try {
                    if (effect != null) {
                        var ve = effect.GetComponent<ShieldVisualEffect>();
                        switch (removeType) {
                            case RemoveType.Fade:
                                ve.Fade(_uc.transform);
                                break;

                            case RemoveType.Break:
                                ve.Break();
                                MessageCenter.shared.SendMessage("SHIELD_BREAK", null);
                                break;
                        }
                    }
                }
                catch {
                }

                MessageCenter.shared.SendMessage("TOGGLE_SHIELD", false);
            }

            _uc.TheBuffMgr.RemoveBuffVisualEffect("Shield");
        }

        private void Update()
        {
            int n = _shields.Count;
            float deltaTime = Time.deltaTime;
            // Walking backwards keeps the indices valid while removing, and a shield whose Step
            // fails is removed with the break effect.
            for (int i = n - 1; i >= 0; --i) {
                if (! _shields[i].Step(deltaTime)) {
                    RemoveShield(_shields[i].ID);
                }
            }
        }
    }
}
