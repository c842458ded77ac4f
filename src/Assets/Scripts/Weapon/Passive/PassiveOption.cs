/*
 * Represents a passive skill by its Id and the unit that owns it. Apply instantiates the skill's
 * pickup prefab and has Owner pick it up, then raises OnSkillApplied. Create builds a selectable
 * info-panel toggle for menus from PrefabPath, which subclasses override to choose another prefab.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using NorviLor;

namespace SeldaVan
{
    public class PassiveOption
    {
        public readonly long Id;
        public UnitController Owner { get; set; }

        public virtual string PrefabPath { get { return string.Format("PassiveSkill/Passive_pickup_{0:D4}", Id); } }
        public event Action<PassiveOption> OnSkillApplied;

        public PassiveOption(long id)
        {
            Id = id;
        }

        public void Apply()
        {
            // Uses the unsuffixed path rather than PrefabPath, so subclasses still apply the base
            // prefab. If loading fails, nothing is instantiated and no event fires.
            string prefab = string.Format("PassiveSkill/Passive_pickup_{0:D4}", Id);
            var res = Resources.Load<PassiveSkill_ItemPickUp>(prefab);
            if (res)
            {
                var sample = GameObject.Instantiate(res);
                sample.OnPickUp(Owner);
                OnSkillApplied?.Invoke(this);
            }
        }

        public virtual Toggle Create(out PassiveSkill_ItemPickUp pickup)
        {
            pickup = Resources.Load<PassiveSkill_ItemPickUp>(PrefabPath);
            if (pickup)
            {
                // The sprite is copied onto the loaded prefab's PassiveSkillBase before it builds
                // the panel.
                var script = pickup.PassiveSkillPrefab.GetComponent<PassiveSkillBase>();
                var sr = pickup.GetComponentInChildren<SpriteRenderer>();
                if (sr)
                {
                    script.Icon = sr.sprite;
                }
                return script.CreateInfoPanel("UI/PassiveSkillTogglePanel").GetComponent<Toggle>();
            }
            Debug.LogError("failed to get prefab: " + PrefabPath);
            return null;
        }

        public override string ToString()
        {
            return string.Format("Passive {0}", Id);
        }
    }
}
