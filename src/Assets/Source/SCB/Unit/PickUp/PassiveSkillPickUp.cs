/*
 * Turns a world pickup into a passive skill. On pickup it instantiates the skill prefab and gives
 * the copy this pickup's sprite as its icon. It then adds the skill to the triggering unit's
 * manager, raises NotifyPickUp, may post a Pickup AI message, and destroys the pickup. Highlight
 * shows a tooltip panel above the pickup. The panel is built once and filled with a localized name
 * and description. Language-change messages, registered in Awake and unregistered in OnDestroy,
 * refresh the text of an already built panel.
 */
using Mivador;
using SeldaVan;
using NorviLor;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class PassiveSkill_ItemPickUp : MonoBehaviour, IItemPickUp
{
    public GameObject PassiveSkillPrefab;
    public bool PlayerAbility = false;

    [SerializeField]
    public int PassiveSkillPickUpPriority = 70;

    public event Action NotifyPickUp;

    /// <summary>
    /// This field is shared by all pickups; it is loaded on the first CreateInfoPanel call and
    /// reused afterwards.
    /// </summary>
    private static GameObject _PanelTooltipPrefab;
    private GameObject _PanelTooltipInstance;

    /// <summary>
    /// OnPickUp(UnitController) sets this and nothing resets it, so from then on the parameterless
    /// OnPickUp skips the AI message too.
    /// </summary>
    bool dontPostAiMessage = false;

    #region Properties

    public bool Equippable { get { return true; } }
    public UnitController TriggerUnitController { get; set; }
    public int PickUpPriority { get; protected set; }

    #endregion

    #region Helper Method

    /// <summary>
    /// For example, id 12 at level 3 gives PassiveSkill/Passive_pickup_0012_3, and level 0 drops
    /// the suffix. D4 and D1 are minimum digit counts, so larger numbers print in full.
    /// </summary>
    public static string FormatPath(long id, long level = 0)
    {
        if (level != 0)
            return string.Format("PassiveSkill/Passive_pickup_{0:D4}_{1:D1}", id, level);
        else
            return string.Format("PassiveSkill/Passive_pickup_{0:D4}", id);
    }

    #endregion

    void Awake()
    {
        PickUpPriority = PassiveSkillPickUpPriority;
        Share<MessageCenter>.shared.Register("UI_CHANGE_LANGUAGE_SETTINGS", UpdateInfoPanel);
        SpriteRenderer sr = GetComponentInChildren<SpriteRenderer>();
        if (sr)
        {
            // This writes to the component on the referenced prefab itself, so the prefab carries
            // this pickup's sprite.
            PassiveSkillPrefab.GetComponent<PassiveSkillBase>().Icon = sr.sprite;
        }
    }

    public void OnPickUp(UnitController uc)
    {
        dontPostAiMessage = true;
        TriggerUnitController = uc;
        OnPickUp();
    }

    public void OnPickUp()
    {
        // Callers of this overload must set TriggerUnitController first. Unity's bool check also
        // fails for a destroyed controller.
        if (!TriggerUnitController)
        {
            Debug.LogError("Pickup Passive Skill failed: no TriggerUnitController!");
            return;
        }
        IPassiveSkill skill = Instantiate(PassiveSkillPrefab).GetComponent<IPassiveSkill>();
        if (skill != null)
        {
            SpriteRenderer sr = this.GetComponentInChildren<SpriteRenderer>();
            if (sr != null)
            {
                skill.Icon = sr.sprite;
            }
            TriggerUnitController.ThePassiveSkillMgr.Add(skill);
        }

        if (NotifyPickUp != null)
            NotifyPickUp();

        if(!dontPostAiMessage)
        {
            UnitBehaviorTreeMsgCenter uc = TriggerUnitController.GetComponent<UnitBehaviorTreeMsgCenter>();
            if(uc != null)
            {
                List<object> args = new List<object>();
                uc.PostAIMessage("Pickup", args);
            }
        }

        // The scene check stops a prefab asset, whose scene is not valid, from being destroyed.
        if (DestroyAfterPickup)
            if(this.gameObject.scene.IsValid())
                Destroy(this.gameObject);
    }

    public void OnDropOff()
    {
    }

    void OnDestroy()
    {
        Share<MessageCenter>.shared.UnRegister("UI_CHANGE_LANGUAGE_SETTINGS", UpdateInfoPanel);
        if (_PanelTooltipInstance != null)
        {
            Destroy(_PanelTooltipInstance);
            _PanelTooltipInstance = null;
        }
    }

    public bool ShowSfx { get { return true; } }
    public bool DestroyAfterPickup { get { return true; } }
    public Renderer Renderer { get { return null; } }
    public HighlightMode HighlightMode { get { return HighlightMode.FilledOnly; } }

    public GameObject CreateInfoPanel()
    {
        if (_PanelTooltipPrefab == null)
        {
            // Resources.Load returns null for a missing resource, and the Instantiate below then
            // throws.
            _PanelTooltipPrefab = Resources.Load("UI/PassiveSkillPanel") as GameObject;
        }
        GameObject obj = Instantiate(_PanelTooltipPrefab);

        // currentSkill and targetTip are recorded here; UpdateInfoPanel does nothing until both
        // are set.
        currentSkill = PassiveSkillPrefab.GetComponent<IPassiveSkill>();
        if (currentSkill != null && obj)
        {
            targetTip = obj.GetComponentInChildren<UIPanelItemTooltips>();
            string curLanguage = LocalizeUtil.Suffix;
            string name = LocalizeUtil.GetLocalized("passive_skill", "name_" + curLanguage, "id", currentSkill.ID);
            // The description shown here is formatted by GetFormattdDescription. A language change
            // replaces it with the raw localized desc column.
            string desc = PassiveSkillBase.GetFormattdDescription(PassiveSkillPrefab.GetComponent<PassiveSkillBase>());

            targetTip.UpdateContent(this.GetComponentInChildren<SpriteRenderer>().sprite, name, desc, currentSkill.Category, true);
        }
        return obj;
    }

    [OnMessage("UI_CHANGE_LANGUAGE_SETTINGS")]
    void UpdateInfoPanel(object w = null, object l = null)
    {
        if (currentSkill == null || targetTip == null)
            return;
        string curLanguage = LocalizeUtil.Suffix;
        string name = LocalizeUtil.GetLocalized("passive_skill", "name_" + curLanguage, "id", currentSkill.ID);
        string desc = LocalizeUtil.GetLocalized("passive_skill", "desc_" + curLanguage, "id", currentSkill.ID);
        targetTip.UpdateContent(this.GetComponentInChildren<SpriteRenderer>().sprite, name, desc, currentSkill.Category, false);
    }

    public bool Highlight(bool focus)
    {
        // Returns false only when this component has been destroyed. Otherwise the panel is built
        // once, placed 1.2 units above the pickup on the world-space canvas, and shown or hidden
        // according to focus.
        if (!this)
            return false;
        if (_PanelTooltipInstance == null)
        {
            _PanelTooltipInstance = CreateInfoPanel();
            _PanelTooltipInstance.transform.SetParent(WorldSpaceCanvas.current.transform);
            _PanelTooltipInstance.transform.position = new Vector3(transform.position.x, transform.position.y + 1.2f, transform.position.z);
        }
        if (_PanelTooltipInstance)
        {
            _PanelTooltipInstance.SetActive(focus);
        }
        return true;
    }

    #region Current
    private IPassiveSkill currentSkill = null;
    private UIPanelItemTooltips targetTip;
    #endregion
}
