/*
 * Describes a passive skill (ID, localized name, category and description) and acts as the
 * IPassiveSkill that actions on the same object call. Show, StartCD, SetPercent, SetText and
 * SetDisabled forward to Observer and do nothing when none is attached. Active and Deactive pass
 * the unit to an IPassiveSkillMonitor on the same object, if there is one. Static helpers build a
 * tooltip whose description is formatted with the first action's Param.
 */
using SeldaVan;
using UnityEngine;

namespace NorviLor
{
    public class PassiveSkillBase : MonoBehaviour, IPassiveSkill
    {
        public Sprite Icon { get; set; }
        public IRelicObserver Observer { get; set; }

        /// <summary>
        /// Looks up the localized name for the numeric m_category in the skill_category table.
        /// </summary>
        public string Category { get { return LocalizeUtil.GetLocalized("skill_category", "name_" + LocalizeUtil.Suffix, "id", m_category.ToString()); } }

        [SerializeField]
        private int m_category;
        
        // 每一个局内专属道具可以由若干个关卡解锁(或有解锁)
        public int[] PrerequisiteIds;

        // 区域(通关后解锁)
        public PassiveRagion Region;

        public string ID { get { return IDPassive; } }
        public string Name { get { return NamePassive; } }
        public virtual string Description { get { return DescriptionPassive; } }

        public string IDPassive;
        public string NamePassive;
        public string DescriptionPassive;

        /// <summary>
        /// E.g. id 7 with level 2 gives Passive_0007_2.prefab, and level 0 omits the suffix; level
        /// 12 gives _12, since D1 only sets a minimum width.
        /// </summary>
        public static string FormatPath(long id, long level = 0)
        {
            return level != 0 ?
                $"Assets/Scripts/PassiveSkill/Prefabs/Passive_{id:D4}_{level:D1}.prefab" :
                $"Assets/Scripts/PassiveSkill/Prefabs/Passive_{id:D4}.prefab";
        }

        public void Show(Vector3 pos)
        {
            // pos is not used; only the observer trigger fires.
            Observer?.Trigger();
        }

        public void StartCD(float duration)
        {
            Observer?.StartCD(duration);
        }

        public void SetPercent(float percent)
        {
            Observer?.SetPercent(percent);
        }

        public void SetText(string text)
        {
            Observer?.SetText(text);
        }

        public virtual void Active(UnitController uc)
        {
            var monitor = GetComponent<IPassiveSkillMonitor>();
            if (monitor == null) { return; }
            monitor.Active(uc);
        }

        public virtual void Deactive(UnitController uc)
        {
            var monitor = GetComponent<IPassiveSkillMonitor>();
            if (monitor == null) { return; }
            monitor.Deactive(uc);
        }

        public GameObject CreateInfoPanel(string path = "UI/CommonItemDescNoTip")
        {
            var infoObject = Instantiate(Resources.Load<GameObject>(path));
            var infoPanel = infoObject.GetComponentInChildren<UIPanelItemTooltips>();

            UpdateInfoPanel( this, infoPanel );

            return infoObject;
        }

        public static void UpdateInfoPanel( PassiveSkillBase skill, UIPanelItemTooltips tooltip )
        {
            string suffix = LocalizeUtil.Suffix;
            string title = LocalizeUtil.GetLocalized( "passive_skill", "name_" + suffix, "id", skill.ID );
            string desc = GetFormattdDescription( skill );

            tooltip.UpdateContent( skill.Icon, title, desc, skill.Category, true);
        }

        public static string GetFormattdDescription( PassiveSkillBase skill )
        {
            string suffix = LocalizeUtil.Suffix;
            string desc = LocalizeUtil.GetLocalized( "passive_skill", "desc_" + suffix, "id", skill.ID );

            var paramAction = skill.GetComponent<IPassiveSkillAction>();
            // Without a Param the localized text is returned as is, so placeholders such as {0}
            // stay in it.
            if (paramAction != null && paramAction.Param != null)
            {
                // Only the first IPassiveSkillAction found supplies the single argument, so text
                // that uses {1} or higher makes string.Format throw.
                desc = string.Format(desc, paramAction.Param);
            }

            return desc;
        }

        public bool Disabled { get; protected set; }
        public void SetDisabled()
        {
            // Disabled can only be set here; nothing in this class clears it.
            Disabled = true;
            Observer?.Disable();
        }
    }
}
