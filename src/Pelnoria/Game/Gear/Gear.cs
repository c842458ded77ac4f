/*
 * Turns a piece of gear into a pickup that, in Awake, rolls stat buffs from its Type and its
 * Min/Max range and builds a text description from them. On pickup the buffs are bound to the
 * collecting unit's buff manager and applied. The gear object is then hidden and moved under the
 * unit's ItemPick child instead of being destroyed. On drop-off the same buffs are reverted.
 * GearBuffHpMax and GearBuffRollCount each undo in OnDropOff exactly what they added in OnPickUp.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using SeldaVan;

namespace NorviLor
{
    public class Gear : MonoBehaviour, IItemPickUp
    {
        public string DisplayName;
        public GearType Type;
        public GearGrade Grade;
        public float Min;
        public float Max;
        public UnitGearMgr Mgr;
        public bool Equippable
        {
            get;
            private set;
        }

        public int PickUpPriority {
            get;
            private set;
        }

        public UnitController TriggerUnitController {
            get;
            set;
        }
        public string Description {get;private set;}

        /// <summary>
        /// Gear is kept after pickup, hidden and reparented rather than destroyed, and plays no
        /// pickup effect.
        /// </summary>
        public  bool ShowSfx => false;
        public  bool DestroyAfterPickup => false;
        public HighlightMode HighlightMode => HighlightMode.FilledOnly;
        public Renderer Renderer => null;

        /// <summary>
        /// Filled once in Awake by GenerateBuffs; OnPickUp and OnDropOff walk this same list, so
        /// each removal matches an earlier application.
        /// </summary>
        private List<IBuff> buffs;
        private UnityEngine.GameObject tooltip;

        /// <summary>
        /// Each buff's Parent is set before its OnPickUp runs, because the buff classes below read
        /// Parent.UC there; Mgr must therefore be set by this point.
        /// </summary>
        public void OnPickUp()
        {
            if (tooltip != null)
            {
                tooltip.SetActive(false);
            }

            foreach (var buff in buffs)
            {
                buff.Parent = Mgr.UC.TheBuffMgr;
                buff.OnPickUp();
            }
            gameObject.SetActive(false);

            if (TriggerUnitController != null)
            {
                var msgCenter = TriggerUnitController.GetComponent<UnitBehaviorTreeMsgCenter>();

                if (msgCenter != null)
                {
                    var OutList = new List<object>();
                    msgCenter.PostAIMessage("Pickup", OutList);
                }

                var pickup = TriggerUnitController.GetComponentInChildren<ItemPick>();
                if(pickup) {
                    // Parenting under the unit's ItemPick keeps the hidden gear with the unit
                    // instead of leaving it at the pickup spot.
                    transform.SetParent(pickup.transform);
                }
            }

        }

        /// <summary>
        /// Reverts the buffs on the unit now held by Mgr.UC; buff.Parent is dereferenced without a
        /// check, so it relies on OnPickUp having assigned it first.
        /// </summary>
        public void OnDropOff()
        {
            foreach (var buff in buffs)
            {
                buff.Parent.UC = Mgr.UC;
                buff.OnDropOff();
            }
        }

        /// <summary>
        /// Buffs are rolled once per instance, so Type, Min, Max and DisplayName must already hold
        /// their serialized values when Awake runs; each spawned copy gets its own roll.
        /// </summary>
        private void Awake()
        {
            GenerateBuffs();
        }

        private void GenerateBuffs()
        {
            buffs = new List<IBuff>();
            // Necklace, and any type not listed, adds no buffs here, which leaves Description
            // holding just DisplayName.
            switch (Type)
            {
                case GearType.Dress:
                    GenerateDressBuffs();
                    break;
                case GearType.Gloves:
                    GenerateGlovesBuffs();
                    break;
                case GearType.Shoes:
                    GenerateShoesBuffs();
                    break;
                case GearType.Necklace:
                    GenerateNecklaceBuffs();
                    break;
            }

            var builder = new StringBuilder();
            builder.AppendLine(DisplayName);
            foreach (var buff in buffs)
            {
                builder.AppendLine(buff.Description);
            }

            Description = builder.ToString();
        }

        /// <summary>
        /// Random.Range with int arguments excludes the upper bound, so count lies in Min..Max-1
        /// and the two counts always add up to Max; e.g. Min 2, Max 6 gives count 2..5 and roll
        /// 4..1.
        /// </summary>
        protected void GenerateDressBuffs()
        {
            var count = UnityEngine.Random.Range((int) Min, (int)Max);
            var roll = (int)Max - count;
            buffs.Add(new GearBuffHpMax { Count = count });
            buffs.Add(new GearBuffRollCount { Count = roll });
        }

        protected void GenerateGlovesBuffs()
        {
            // The float Range includes both ends, so a lies in Min..0.9*Max and b = Max - a is at
            // least 0.1*Max; e.g. Min 10, Max 50 gives a in 10..45 and b in 5..40.
            var a = UnityEngine.Random.Range(Min, Max * 0.9f);
            var b = Max - a;
            buffs.Add(new GearBuffAttack { ExtraPercent = a });
            buffs.Add(new GearBuffAttackSpeed { ExtraPercent = b });
        }

        protected void GenerateShoesBuffs()
        {
            // Same split as the gloves: the two percentages always sum to Max.
            var a = UnityEngine.Random.Range(Min, Max * 0.9f);
            var b = Max - a;
            buffs.Add(new GearBuffMoveSpeed { ExtraPercent = a });
            buffs.Add(new GearBuffRollRecovery { ExtraPercent = b });
        }

        /// <summary>
        /// Empty hook that a subclass can override to add necklace buffs.
        /// </summary>
        protected virtual void GenerateNecklaceBuffs() { }

        /// <summary>
        /// Both the root object's layer and its tag must match; a child collider is judged through
        /// its root.
        /// </summary>
        private bool IsValidPlayer(Collider2D other)
        {
            Transform rootTrans = other.transform.root;
            if (rootTrans.gameObject.layer == UnityEngine.LayerMask.NameToLayer("PlayerUnit") && rootTrans.gameObject.tag == "Player")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Instantiates the prefab at path and fills its tooltip panel with this gear's sprite,
        /// name and Description. The new object goes to the caller; the local variable shadows the
        /// tooltip field rather than setting it.
        /// </summary>
        public UnityEngine.GameObject CreateInfoPanel(string path = "UI/CommonGearDescription")
        {
            UnityEngine.GameObject tooltip = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load(path)) as UnityEngine.GameObject;
            var tooltipPanel = tooltip?.GetComponentInChildren<UIPanelGearTooltips>();
            if (tooltipPanel) {
                var sprite = GetComponentInChildren<SpriteRenderer>().sprite;
                tooltipPanel.UpdateContent(sprite, DisplayName, Description);
            }

            return tooltip;
        }

        /// <summary>
        /// Returns true for either focus value.
        /// </summary>
        public bool Highlight(bool focus)
        {
            return true;
        }
    }

    public class GearBuffHpMax : BuffProperties
    {
        public int Count;

        public override string Description
        {
            get
            {
                return  $"生命上限: {Count}";
            }
        }

        public override void OnPickUp()
        {
            // Each Count point is worth 20 max HP, e.g. Count 3 adds 60 while the description
            // shows 3; OnDropOff subtracts the same amount.
            Parent.UC.HPMAX += Count * 20;
        }

        public override void OnDropOff()
        {
            Parent.UC.HPMAX -= Count * 20;
        }
    }

    public class GearBuffRollCount : BuffProperties
    {
        public int Count;

        public override string Description
        {
            get
            {
                return $"体力上限: {Count}" ;
            }
        }

        public override void OnPickUp()
        {
            // Skipped when there is no PlayerRollController, both on apply and on revert, so the
            // pair stays balanced.
            var rc = Parent.UC.GetComponent<PlayerRollController>();
            if (rc)
            {
                rc.RollMax += Count;
            }
        }

        public override void OnDropOff()
        {
            var rc = Parent.UC.GetComponent<PlayerRollController>();
            if (rc)
            {
                rc.RollMax -= Count;
            }
        }
    }
}
