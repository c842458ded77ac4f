/*
 * Defines a pickup weapon component with a base damage range, a bonus from enhancements, and a
 * list of buffs. It also builds the weapon's localized text and tooltip panels and computes hit
 * damage. Pickup and equip work as a sequence: pickup or assignment adds the weapon to a unit's
 * weapon list, OnActive pushes the weapon-targeted buffs onto the wielder, and OnHitTarget runs
 * CalDamage and then copies target and owner buffs onto the units. Localized strings are cached
 * and rebuilt when the cache is empty or the recorded language suffix no longer matches
 * LocalizeUtil.Suffix. Static knobs shared by every weapon control extra random buffs, morphing
 * and doubled buff application.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mivador;
using SCB;
using SCBUI;
using SeldaVan;
using LORVIRAUtility;
using UnityEngine;

namespace NorviLor {
    /// <summary>
    /// Uses one MonoBehaviour to act as a ground pickup, an equipped weapon and a damage source.
    /// _weaponBuffs holds every buff on the weapon, and _enhanceBuffs is the subset that was added
    /// randomly or by relics.
    /// </summary>
    public class WeaponBase : MonoBehaviour, IItemPickUp, IWeapon, IOwnable, IDamageSource {
        
        #region 静态属性
        
        /// <summary>
        /// Shared by all weapons: ApplyBuffsOnTarget compares Random.value against this once per
        /// hit to decide whether to add one extra random buff.
        /// </summary>
        public static float ExtraBuffProbability { get; set; }
        
        /// <summary>
        /// Shared by all weapons: Update checks only whether this is nonzero before it tries to
        /// morph a weapon that overlaps an offence collider.
        /// </summary>
        public static float MorphProbability { get; set; }
        
        /// <summary>
        /// When true, ApplyBuffOnTarget adds every target buff copy a second time and raises
        /// OnBuffPlus.
        /// </summary>
        public static bool OnePlusBuff { get; set; }
        
        /// <summary>
        /// Raised by Update after a weapon has been replaced by a random weapon of the same grade.
        /// </summary>
        public static event Action OnMorphed;
        
        /// <summary>
        /// Raised by ApplyBuffOnTarget each time OnePlusBuff makes it apply a copy twice.
        /// </summary>
        public static event Action OnBuffPlus;
        
        #endregion
        
        #region IItemPickUp
        
        /// <summary>
        /// The pickup interface members below are fixed constants for every weapon: no pickup
        /// effect, can be equipped, kept after pickup, filled highlight and no renderer override.
        /// </summary>
        public bool ShowSfx
        {
            get
            {
                return false;
            }
        }

        public bool Equippable
        {
            get
            {
                return true;
            }
        }

        public bool DestroyAfterPickup
        {
            get
            {
                return false;
            }
        }

        public HighlightMode HighlightMode
        {
            get
            {
                return global::HighlightMode.FilledOnly;
            }
        }

        public Renderer Renderer
        {
            get
            {
                return null;
            }
        }
        
        #endregion
        
        #region IWeapon

        public UnitController TriggerUnitController { get; set; }

        /// <summary>
        /// Alias of TriggerUnitController. Damage and buff code reads Mgr.UC instead, so the two
        /// can differ until Mgr is set.
        /// </summary>
        public UnitController UC
        {
            get
            {
                return this.TriggerUnitController;
            }
        }

        [Header("弓箭蓄力时间")]
        public float ChargingDuration = 1f;

        /// <summary>
        /// for tracing
        /// </summary>
        public string DebugInfo { get; protected set; }

        public UnitWeaponMgr Mgr { get; set; }

        private string currentSuffix;
        
        public string CurrentSuffix => this.currentSuffix;

        /// <summary>
        /// Fraction of a point left over from the previous hit. CalDamage adds it to the next hit
        /// so that fractional damage is not lost. OnActive resets it to 0.
        /// </summary>
        protected float _lastDamageRemainder;

        private string _categoryName;
        
        /// <summary>
        /// Cached label for the category name. It is rebuilt when empty or when the language suffix
        /// differs from currentSuffix. Because currentSuffix changes only when a panel is built or
        /// refreshed, it is looked up again on every read until then.
        /// </summary>
        public string DisplayCategoryName
        {
            get
            {
                if (string.IsNullOrEmpty(this._categoryName) || this.CurrentSuffix != LocalizeUtil.Suffix)
                {
                    var suffix = LocalizeUtil.Suffix;
                    this._categoryName = LocalizeUtil.GetLocalized("weapon_category", suffix,"id", this.WeaponCategoryName);
                }
                
                return this._categoryName;
            }
        }
        
        public string CategoryName
        {
            get
            {
                return this.WeaponCategoryName;
            }
        }

        protected virtual float TemporaryBoost
        {
            get
            {
                return 1f;
            }
        }

        public virtual float BuffBoost
        {
            get { return 1f; }
        }

        /// <summary>
        /// Returns a new list on every read, so callers can change the result without affecting the
        /// weapon's own buffs.
        /// </summary>
        public List<IBuff> WeaponBuffs
        {
            get
            {
                List<IBuff> list = new List<IBuff>();
                list.AddRange(_weaponBuffs);
                return list;
            }
        }
        
        /// <summary>
        /// Unlike WeaponBuffs, this returns the live list of enhancement buffs without copying it.
        /// </summary>
        internal List<IBuff> ExtraBuffs
        {
            get
            {
                return this._enhanceBuffs;
            }
        }

        //use spriterenderer instead of image
        //使用spriterender component
        private SpriteRenderer iconRenderer;
        public virtual Sprite Icon
        {
            get
            {
                // Lazily finds the "icon" child when Awake did not cache it. If that child is
                // missing, iconT is null and the next line throws.
                if (!this.iconRenderer)
                {
                    var iconT = this.transform.Find("icon");
                    this.iconRenderer = iconT.GetComponent<SpriteRenderer>();
                }

                return this.iconRenderer.sprite;
            }
        }
        
        public virtual Sprite Icon2
        {
            get
            {
                return null;
            }
        }

        public GameObject WeaponGameObject
        {
            get
            {
                return base.gameObject;
            }
        }

        protected string _WeaponTitle;

        /// <summary>
        /// Title is the localized name followed by one '+' per enhancement. For example,
        /// EnhancedCount 2 gives "Name++". Enhance clears the cache so that the marks are rebuilt.
        /// </summary>
        public virtual string WeaponTitle
        {
            get
            {
                if (string.IsNullOrEmpty(this._WeaponTitle) || this.CurrentSuffix != LocalizeUtil.Suffix)
                {
                    var suffix = LocalizeUtil.Suffix;
                    string localized = LocalizeUtil.GetLocalized("weapon_description", "name_"+ suffix,"name_cn", this.WeaponDisplayNameID);
                    StringBuilder stringBuilder = new StringBuilder();
                    for (int i = 0; i < this.EnhancedCount; i++)
                    {
                        stringBuilder.Append('+');
                    }
                    this._WeaponTitle = string.Format("{0}{1}", localized, stringBuilder);
                }
                return this._WeaponTitle;
            }
        }

        protected string _Description;

        /// <summary>
        /// Rich-text description with the weapon text at size 20. DescNoSize is the same text with
        /// no size tag. Both are cached under the same suffix rule as the title.
        /// </summary>
        public virtual string Description
        {
            get
            {

                if (string.IsNullOrEmpty(this._Description) || this.CurrentSuffix != LocalizeUtil.Suffix)
                {
                    this._Description = FormatDesc(20);
                }
                return this._Description;
            }
        }

        protected string _descNoSize;

        public string DescNoSize
        {
            get
            {
                if (string.IsNullOrEmpty(this._descNoSize) || this.CurrentSuffix != LocalizeUtil.Suffix)
                {
                    this._descNoSize = FormatDesc(0);
                }

                return this._descNoSize;
            }
        }

        /// <summary>
        /// Builds one line per buff, then a blank line, then the weapon's own localized
        /// description, and finally trims outer spaces and line breaks.
        /// </summary>
        private string FormatDesc(int size)
        {
            string suffix = LocalizeUtil.Suffix;
            StringBuilder builder = new StringBuilder();
            // The foreach casts each entry to BuffProperties, so any IBuff of another type in
            // _weaponBuffs throws InvalidCastException here.
            foreach (BuffProperties b in _weaponBuffs)
            {
                var description = b.Description;
                if (string.IsNullOrEmpty(description))
                {
                    // In builds, buffs without a description are left out. In the editor they show
                    // their type name so that they stay visible while testing.
                    if (!Application.isEditor)
                    {
                        continue;
                    }
                    description = b.GetType().Name;
                }
                // '+' marks buffs added through enhancement or relics, and '*' marks the rest. An
                // enhance buff "Burn" with no creator produces "+  Burn", with two spaces from the
                // format string.
                string symbol = _enhanceBuffs.Contains(b) ? "+ " : "* ";
                string creator = string.Empty;
                if (!string.IsNullOrEmpty(b.RelicsCreator))
                {
                    creator = string.Format("[<color=#CC2EFA>{0}</color>]", LocalizeUtil.GetLocalized("passive_skill", "name_" + suffix, "id",
                        b.RelicsCreator));
                }
                
                UIHelper.GetInstance().replaceTextColor(ref description);
                
                builder.AppendFormat("{1} {2}{0}\n", description, symbol, creator);
            }
            // The blank separator line is added only when at least one buff exists, and the final
            // Trim removes it again if nothing follows.
            if (this._weaponBuffs.Count > 0)
            {
                builder.AppendLine();
            }

            var weaponDescription = LocalizeUtil.GetLocalized("weapon_description", "desc_"+suffix,"name_cn", this.WeaponDisplayNameID);
            
            // Leaves out the weapon description when the lookup returns the display ID itself.
            if (!weaponDescription.Equals(WeaponDisplayNameID))
            {
                // size 0, as used by DescNoSize, drops the size tag and the trailing newline.
                if (size > 0)
                {
                    builder.AppendFormat("<size={1}><color=white>{0}</color></size>\n", weaponDescription, size);
                }
                else
                {
                    builder.AppendFormat("<color=white>{0}</color>", weaponDescription);
                }
            }
            return builder.ToString().Trim(new[]{' ', '\n', '\r'});
        }

        protected string _damageText;

        
        /// <summary>
        /// Rebuilt on every read: the localized label with "min ~ max", then the enhancement bonus
        /// if it is positive, then the wielder's IncreaseBaseDamage as a whole-number percentage
        /// (0.25 shows as 25 percent). _damageText only keeps the last result.
        /// </summary>
        public virtual string DamageText
        {
            get
            {
                var suffix = LocalizeUtil.Suffix;
                string localized = LocalizeUtil.GetLocalized("localization", suffix,"cn", "攻击力");
                StringBuilder builder = new StringBuilder();
                builder.Append(string.Format("{0}: {1} ~ {2}", localized, this.DamageMin, this.DamageMax));
                if (this.extraDamage > 0)
                {
                    builder.Append(string.Format(" <color=#FDFD23>(+{0})</color>", this.extraDamage));
                }

                // Mgr is null while the weapon lies on the ground, so the percentage appears only
                // for a held weapon.
                if (Mgr != null && Mgr.UC)
                {
                    float rollCutBoost = Mgr.UC.GetUnitProperty("IncreaseBaseDamage", 0f);
                    if (rollCutBoost > 0)
                    {
                        builder.Append(string.Format("<color=#F24B31>  ↑ {0:P0}</color>", rollCutBoost));
                    }
                }
                
                this._damageText = builder.ToString();
                return this._damageText;
            }
        }
        
        protected string _WeaponStory;
        
        public virtual string WeaponStory
        {
            get
            {
                // Produces the sized story text when WeaponDisplayDescription is non-empty or the
                // suffix has changed, and an empty string otherwise. The text is rebuilt on every
                // qualifying read.
                if (!string.IsNullOrEmpty(this.WeaponDisplayDescription) || this.CurrentSuffix != LocalizeUtil.Suffix)
                {
                    string suffix = LocalizeUtil.Suffix;
                    string localized = LocalizeUtil.GetLocalized("weapon_description", "desc_"+suffix,"name_cn", this.WeaponDisplayNameID);
                    this._WeaponStory = string.Format("<size=20><color=white>{0}</color></size>\n", localized);
                }
                else
                {
                    this._WeaponStory = "";
                }
                
                return this._WeaponStory;
            }
        }

        public virtual string WeaponStoryNoSize
        {
            get
            {
                var suffix = LocalizeUtil.Suffix;
                string localized = LocalizeUtil.GetLocalized("weapon_description", "desc_"+suffix,"name_cn", this.WeaponDisplayNameID);
                return string.Format("<color=white>{0}</color>", localized.Trim(new[]{' ', '\n', '\r'}));
            }
        }

        public virtual WeaponGradeEnum Grade
        {
            get
            {
                return WeaponGrade;
            }
        }
        
        public virtual Color GlitterColor
        {
            get
            {
                return TheWeaponGlitterColor;
            }
            protected set
            {
                TheWeaponGlitterColor= value;
            }
        }

        [SerializeField] private float stunDuration = 0.3f;
        /// <summary>
        /// 武器对目标造成的硬直时间
        /// </summary>
        public float StunDuration
        {
            get { return stunDuration; }
        }

        /// <summary>
        /// Copied from WeaponPickUpPriority in Awake.
        /// </summary>
        public int PickUpPriority { get; protected set; }
        
        public virtual string AmmoStatus
        {
            get
            {
                return string.Empty;
            }
        }
        
        public int Price { get; set; }
        
        #endregion
        
        #region IExtendableWeapon
        
        public string WeaponCategoryName;
        
        public string WeaponDisplayCategoryNameID;
        
        public string WeaponDisplayNameID;
        
        public string WeaponDisplayDescription;

        public GameObject PrefabSpecialSkill;
        
        public int DamageMin;
        
        public int DamageMax;

        [HideInInspector]
        public int CriticalDamageMin;

        [HideInInspector]
        public int CriticalDamageMax;

        public WeaponGradeEnum WeaponGrade = WeaponGradeEnum.WHITE;
        
        public int WeaponLevel = 1;

        public int WeaponPickUpPriority = 50;

        [HideInInspector]
        public int CurWeaponDurability;

        [HideInInspector]
        public int MaxWeaponDurability = 100;

        public Color TheWeaponGlitterColor = new Color(1F, 1F, 1F, 1F);
        
        /// <summary>
        /// Every buff on the weapon: inspector buff components collected in Awake, random
        /// properties from Start, and buffs added through AddExtraBuff.
        /// </summary>
        protected List<IBuff> _weaponBuffs = new List<IBuff>();

        /// <summary>
        /// Subset of _weaponBuffs that FormatDesc marks with '+'. ShouldAddBuff counts it and
        /// GetWeaponStats saves it.
        /// </summary>
        private List<IBuff> _enhanceBuffs = new List<IBuff>();
        
        #endregion
        
        #region 显示详情
        
        private Collider2D collider;
        /// <summary>
        /// Overlap query state for the morph check in Update. The one-slot result array is enough
        /// because only whether any overlap exists is used.
        /// </summary>
        private Collider2D[] results;
        private ContactFilter2D filter;
        protected GameObject _WeaponPanel;
        private float _panelHideTime;
        private static GameObject _PanelPrefab;
        private List<UIPanelPropertiesToolTips> currentTips = new List<UIPanelPropertiesToolTips>();

        private SCBEase<Vector3> _ease = new SCBEase<Vector3>();

        /// <summary>
        /// Shows or hides the floating info panel. It returns false only when the component has
        /// already been destroyed.
        /// </summary>
        public bool Highlight(bool focus)
        {
            if (!this)
            {
                return false;
            }
            // Builds the panel once and reuses it afterwards. If creation throws, for example
            // because the prefab is missing and CreateInfoPanel returns null, the exception is
            // swallowed and the next call tries again.
            if (!(this._WeaponPanel != null))
            {
                try
                {
                    this._WeaponPanel = this.CreateInfoPanel("UI/WeaponPanel/WeaponPanel").gameObject;
                    this._WeaponPanel.transform.SetParent(CurrentBaseT<WorldSpaceCanvas>.current.transform);
                    // Scales the panel down so that canvas-sized UI fits in world units on the
                    // world-space canvas.
                    float scale = 0.005f;
                    this._WeaponPanel.transform.localScale = new Vector3(scale, scale, 1);
                }
                catch (Exception ex)
                {

                }
            }
            if (this._WeaponPanel != null)
            {
                if (focus)
                {
                    // Places the panel 0.3 world units (1.2 × 0.25) above the weapon, only when it
                    // is being shown.
                    this._WeaponPanel.transform.position = this.transform.position + (1.2f * Vector3.up * 0.25f);
                }
                this._WeaponPanel.SetActive(focus);
            }
            return true;
        }
        
        public UIPanelPropertiesToolTips CreateInfoPanel(string path = "UI/WeaponPanel/WeaponPanel")
        {
            GameObject prefab = Resources.Load(path) as GameObject;
            // Logs an error and returns null when the resource path does not load a GameObject.
            if (!prefab)
            {
                Debug.LogError("failed to load prefab: " + path);
                return null;
            }

            return this.CreateInfoPanel(prefab.GetComponent<UIPanelPropertiesToolTips>(), true);
        }
        
        /// <summary>
        /// Instantiates a tooltip and fills it for this weapon. It also records the current suffix
        /// so that cached strings count as current, and tracks the panel so that OnDestroy can
        /// remove it.
        /// </summary>
        public UIPanelPropertiesToolTips CreateInfoPanel(UIPanelPropertiesToolTips prefab, bool altSize)
        {
            
            UIPanelPropertiesToolTips panel = Instantiate(prefab);
            if (panel)
            {
                panel.PresentingWeapon = this;
                PopulatePanel(panel, this, altSize);
                this.currentSuffix = LocalizeUtil.Suffix;
                // Removes entries whose panels have been destroyed, using Unity's destroyed-object
                // equality with null, so that the list does not grow with dead panels.
                int i = 0;
                while (i < this.currentTips.Count)
                {
                    if (this.currentTips[i] == null)
                    {
                        this.currentTips.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
                this.currentTips.Add(panel);
            }

            return panel;
        }
        
        /// <summary>
        /// Reuses an existing tooltip. Cached strings are refreshed first when the language changed
        /// since the last fill.
        /// </summary>
        public void UpdateInfoPanel(UIPanelPropertiesToolTips tip, bool altSize = true)
        {
            tip.PresentingWeapon = this;
            if (this.CurrentSuffix != LocalizeUtil.Suffix)
            {
                this.UpdateSelfInfo();
            }
            PopulatePanel(tip, this, altSize);
            this.currentSuffix = LocalizeUtil.Suffix;
        }
        
        /// <summary>
        /// Reads each cached property so that any cache with a stale suffix rebuilds. The suffix is
        /// stored only after all reads, because storing it earlier would let later getters treat
        /// stale caches as current.
        /// </summary>
        public void UpdateSelfInfo()
        {
            var count = 0;
            var empty = string.Empty;
            empty = this.WeaponTitle;
            empty = this.Description;
            empty = this.DescNoSize;
            empty = this.DisplayCategoryName;
            empty = this.DamageText;
            if (count == 0)
            {
                empty = this.WeaponStoryNoSize;
            }
            else
            {
                empty = this.WeaponStory;
            }
            this.currentSuffix = LocalizeUtil.Suffix;
        }

        /// <summary>
        /// Applies the grade color to the title and to each optional background. Optional parts are
        /// null-checked, but WeaponIcon, WeaponTitle, WeaponDescription and WeaponDamage must
        /// exist.
        /// </summary>
        private static void PopulatePanel(UIPanelPropertiesToolTips tip, WeaponBase weapon, bool altSize = true)
        {
            // Uses Grade rather than WeaponGrade, so subclasses that override Grade also recolor
            // the panel.
            var gradeColor = WeaponDataProviderMgr.shared.GetWeaponGradeColor(weapon.Grade);
            tip.WeaponIcon.sprite = weapon.Icon;
            if (tip.WeaponIconOuterBK != null)
            {
                tip.WeaponIconOuterBK.color = gradeColor;
            }
            if (tip.WeaponIconInnerBK != null)
            {
                tip.WeaponIconInnerBK.color = gradeColor;
            }
            tip.WeaponTitle.text = weapon.WeaponTitle;
            tip.WeaponDescription.text = altSize ? weapon.Description : weapon.DescNoSize;

            tip.WeaponTitle.color = gradeColor;

            if (tip.WeaponType != null)
            {
                tip.WeaponType.text = weapon.DisplayCategoryName;
            }
            tip.WeaponDamage.text = weapon.DamageText;
            if (tip.WeaponDamageBK != null)
            {
                tip.WeaponDamageBK.color = gradeColor;
            }
            if (tip.WeaponOuterBK != null)
            {
                tip.WeaponOuterBK.color = gradeColor;
            }
            if (tip.WeaponStory != null)
            {
                tip.WeaponStory.text = altSize ? weapon.WeaponStory : weapon.WeaponStoryNoSize;
            }

            // The sized variant wraps the title, and the compact variant lets it overflow on one
            // line.
            tip.WeaponTitle.horizontalOverflow = altSize
                ? HorizontalWrapMode.Wrap
                : HorizontalWrapMode.Overflow;

            tip.gameObject.SetActive(true);
        }

        /// <summary>
        /// Scans only the direct children. If names repeat, the last match wins, and nothing
        /// changes unless both the named panel and "MaskObj" are found.
        /// </summary>
        public void ResizePanelMask(ref GameObject panel, string childPanelName)
        {
            GameObject childPanel = null;
            GameObject mask = null;
            for (int i = 0; i < panel.transform.childCount; i++)
            {
                var child = panel.transform.GetChild(i).gameObject;
                if (child.name == childPanelName)
                {
                    childPanel = child;
                }
                if (child.name == "MaskObj")
                {
                    mask = child;
                }
            }
            if (childPanel != null && mask != null)
            {
                var panelRect = childPanel.GetComponent<RectTransform>();
                var maskRect = mask.GetComponent<RectTransform>();
                // Uses localScale as the mask size, 2 units smaller than the panel. A 300×200
                // panel gives scale (298, 198) and local y 198/2 − 50 = 49.
                maskRect.localScale = new Vector3(panelRect.rect.width - 2f, panelRect.rect.height - 2f, 1f);
                maskRect.localPosition = new Vector2(0f, maskRect.localScale.y / 2f - 50f);
            }
        }

        #endregion

        #region 武器强化

        /// <summary>
        /// Enhance stops once EnhancedCount reaches this value.
        /// </summary>
        public const int MaxEnhanceCount = 3;

        public bool Enhanced
        {
            get
            {
                return this.EnhancedCount >= MaxEnhanceCount;
            }
        }
        
        public int EnhancedCount { get; private set; }

        

        /// <summary>
        /// Makes an enhanced copy and leaves this weapon unchanged. Instantiate clones only
        /// serialized state, so the bonus damage, enhance count and buff lists are copied by hand
        /// into new lists that the two weapons do not share.
        /// </summary>
        public WeaponBase CreateEnhanced()
        {
            var enhanced = Instantiate(this);
            enhanced.extraDamage = this.extraDamage;
            enhanced.EnhancedCount = this.EnhancedCount;
            enhanced._weaponBuffs = new List<IBuff>(this._weaponBuffs);
            enhanced._enhanceBuffs = new List<IBuff>(this._enhanceBuffs);
            enhanced.Enhance();

            return enhanced;
        }

        /// <summary>
        /// Does nothing once the cap is reached. Each step adds 15% of the current maximum damage,
        /// so steps compound: with DamageMax 20, the first step adds ceil(3.0) = 3 and the second
        /// adds ceil(23 × 0.15 = 3.45) = 4.
        /// </summary>
        public bool Enhance()
        {
            if (this.Enhanced)
            {
                return false;
            }

            bool success = false;

            IncreaseExtraDamage(0.15f);

            EnhancedCount += 1;

            // Clears the caches that show the bonus and the '+' marks so that the next read
            // rebuilds them.
            this._damageText = string.Empty;
            this._WeaponTitle = string.Empty;

            return success;
        }
        
        /// <summary>
        /// Destroys the open info panel, so Highlight builds a new one with the new buff list. It
        /// also clears both description caches.
        /// </summary>
        private void ClearDescription()
        {
            if (this._WeaponPanel)
            {
                Destroy(this._WeaponPanel);
            }
            this._descNoSize = string.Empty;
            this._Description = string.Empty;
        }

        private bool AddExtraBuff(WeaponGradeEnum grade, string relicsCreator)
        {
            // Asks for one random property for the given grade, passing the existing buffs. A null
            // result adds nothing and returns false.
            var given = WeaponPropertiesActivator.shared.AddRandomProperties(grade, 1, _weaponBuffs);
            if (given == null)
            {
                return false;
            }
            foreach (BuffProperties b in given)
            {
                b.Owner = this;
                // Extra buffs apply at most once per unit, carry their relic creator for the
                // description tag, and are typed OTHER.
                b.MaxBuffCount = 1;
                b.RelicsCreator = relicsCreator;
                b.BuffType = BuffMgr.BuffEnum.OTHER;
            }

            ClearDescription();

            // Adds the buffs to both lists so that they count as enhancement buffs and show with
            // '+'.
            _weaponBuffs.AddRange(given);
            _enhanceBuffs.AddRange(given);
            return true;
        }

        /// <summary>
        /// Adds a ready-made buff without changing its MaxBuffCount or type, then invalidates the
        /// description.
        /// </summary>
        public void AddExtraBuff(IBuff buff)
        {
            buff.Owner = this;
            _weaponBuffs.Add(buff);
            _enhanceBuffs.Add(buff);
            ClearDescription();
        }
        
        //重铸词条
        public void RecastBuff(string relicId)
        {
            if (recasted)
            {
                return;
            }
            // Limits the grade index to 2..11 before it rolls the extra property. For example,
            // index 0 rolls as 2 and 15 rolls as 11. The recasted flag lets this run only once per
            // instance.
            int grade = Mathf.Clamp((int) this.Grade, 2, 11);
            this.AddExtraBuff((WeaponGradeEnum)grade, relicId);
            recasted = true;
        }
        
        private bool recasted;
        
        private int extraDamage;

        #endregion
        
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("buff count = {0}\n", this.WeaponBuffs.Count);
            int index = 0;
            foreach (var b in this.WeaponBuffs)
            {
                builder.AppendFormat("{0}/{1}: {2}-{3}\n", ++index, this.WeaponBuffs.Count, b.Name, b.Grade);
            }
            return string.Format("{0}-{1}: ({2}~{3})\n{4}", new object[] { this.WeaponTitle, this.Grade, this.DamageMin + this.extraDamage, this.DamageMax + this.extraDamage, builder.ToString() });
        }

        /// <summary>
        /// For WHITE, MaxBuffCount returns −1, so this is never true because a count cannot be
        /// below zero.
        /// </summary>
        private bool ShouldAddBuff
        {
            get
            {
                return _enhanceBuffs.Count < MaxBuffCount(Grade);
            }
        }

        /// <summary>
        /// 武器初始词缀最大数量
        /// </summary>
        /// <param name="grade"></param>
        /// <returns></returns>
        internal static int MaxBuffCount(WeaponGradeEnum grade)
        {
            // WHITE maps to −1, grades below GREEN to 1, grades up to RED to 2, and any later
            // grade to 0. Start adds random buffs only for positive results.
            int max = 0;
            if (grade == WeaponGradeEnum.WHITE)
            {
                max = -1;
            }
            else if (grade < WeaponGradeEnum.GREEN)
            {
                max = 1;
            }
            else if (grade <= WeaponGradeEnum.RED)
            {
                max = 2;
            }

            return max;
        }

        /// <summary>
        /// increase extra damage by percent of base damage
        /// </summary>
        /// <param name="percent">[0, 1]</param>
        /// <returns></returns>
        public int IncreaseExtraDamage(float percent)
        {
            // Rounds up, so any positive percent of a positive base adds at least 1. The base
            // includes earlier bonuses, which makes repeated calls compound.
            int added = Mathf.CeilToInt((this.DamageMax + this.extraDamage) * percent);
            this.IncreaseExtraDamage(added);
            return added;
        }

        public void IncreaseExtraDamage(int amount)
        {
            this.extraDamage += amount;
            this._damageText = string.Empty;
        }

        #region mono callback

        /// <summary>
        /// Normalizes the icon child: it is pulled slightly toward the camera on z, scaled 2.5×,
        /// unrotated and cached for Icon.
        /// </summary>
        protected virtual void Awake()
        {
            this.PickUpPriority = WeaponPickUpPriority;
            var iconT = this.transform.Find("icon");
            if (iconT != null)
            {
                var pos = iconT.localPosition;
                pos.z = -0.1f;
                iconT.localPosition = pos;

                iconT.localScale = Vector3.one * 2.5f;

                iconT.localRotation = Quaternion.identity;

                this.iconRenderer = iconT.GetComponent<SpriteRenderer>();
            }

            // Every weapon instance starts at full durability.
            this.CurWeaponDurability = this.MaxWeaponDurability;
            
            // Buffs defined as components on the prefab become weapon buffs owned by this weapon.
            // They are not added to _enhanceBuffs, so they show with '*'.
            var datas = GetComponents<BuffDataMonobehaviour>();
            if (datas != null && datas.Length > 0)
            {
                for (int i = 0; i < datas.Length; i++)
                {
                    datas[i].Buff.Owner = this;
                    _weaponBuffs.Add(datas[i].Buff);
                }
            }

            // Restricts the overlap check to trigger colliders on the PlayerUnitOffence layer, so
            // only offence colliders set off morphing.
            this.filter = new ContactFilter2D();
            this.filter.useTriggers = true;
            this.filter.SetLayerMask(1 << LayerMask.NameToLayer("PlayerUnitOffence"));
            this.results = new Collider2D[1];
            collider = GetComponent<Collider2D>();
        }

        /// <summary>
        /// Adds MaxBuffCount(Grade) random properties once. Start runs after Awake, so the
        /// activator sees the buffs that came from components.
        /// </summary>
        private void Start()
        {
            int maxBuffCount = WeaponBase.MaxBuffCount(this.Grade);
            if (maxBuffCount > 0)
            {
                var buffs = WeaponPropertiesActivator.shared.AddRandomProperties(this.WeaponGrade, maxBuffCount, this._weaponBuffs);
                if (buffs != null)
                {
                    foreach (var b in buffs)
                    {
                        b.Owner = this;
                    }
                    this._weaponBuffs.AddRange(buffs);
                    this._enhanceBuffs.AddRange(buffs);
                }
            }
        }

        private bool alreadyMorphed;
        
        private void Update()
        {
            // The morph check stops for good once a weapon has morphed, and it also stops while
            // MorphProbability is zero or the weapon has no Collider2D.
            if (alreadyMorphed || Mathf.Approximately(MorphProbability, 0f) || !this.collider)
            {
                return;
            }
            // OverlapCollider returns the number of hits it found, so any positive count means an
            // offence collider touches the weapon.
            if (this.collider.OverlapCollider(this.filter, this.results) > 0)
            {
                // Replacement candidates are weapon prefabs under Resources "Weapon" with the same
                // Grade and one of these four category names, excluding this object.
                var categories = new[] {"SingleHandSword", "TwoHandSword", "Hammer", "Bow"};
                var other = Resources.LoadAll<WeaponBase>("Weapon").Where(m =>
                    m.Grade == this.Grade && categories.Contains(m.WeaponCategoryName)).Except(new[] {this});
                // other is a deferred query, so Count() and ElementAt each run LoadAll and the
                // filter again.
                if (other.Count() > 0)
                {
                    // The integer Random.Range excludes the maximum, so the index always stays
                    // within the candidate list.
                    var which = UnityEngine.Random.Range(0, other.Count());
                    var newW = Instantiate(other.ElementAt(which));
                    var w = newW.GetComponent<WeaponBase>();
                    if (w)
                    {
                        // Marks the replacement so that it never morphs again when it overlaps the
                        // same offence collider.
                        w.alreadyMorphed = true;
                        WeaponDataProviderMgr.shared.ConfigureWeapon(w);
                    }
                    newW.transform.position = this.transform.position;
                    // Destroys this weapon after the new one is placed at its position, then
                    // raises OnMorphed.
                    Destroy(this.gameObject);
                    OnMorphed?.Invoke();
                }
            }
        }

        /// <summary>
        /// Removes every tooltip panel this weapon created and that still exists, so no panel
        /// outlives its weapon.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var tip in currentTips)
            {
                if (tip != null)
                {
                    Destroy(tip.gameObject);
                }
            }
        }

        /// <summary>
        /// Equips the weapon on a unit. Only buffs targeted at WEAPON are parented to the unit's
        /// buff manager, registered for messages and added. OnDeactive undoes the same subset.
        /// </summary>
        public virtual void OnActive(UnitController uc)
        {
            Share<MessageCenter>.shared.Register(this, true);

            TriggerUnitController = uc;
    
            // Clears the fractional carry so that damage left over from an earlier wielder or
            // equip does not add to the first hit.
            this._lastDamageRemainder = 0;
            foreach (IBuff buff in this._weaponBuffs)
            {
                if (buff.Target == IBuffTargetEnum.WEAPON)
                {
                    buff.Parent = uc.TheBuffMgr;
                    Share<MessageCenter>.shared.Register(buff, true);
                    uc.TheBuffMgr.AddBuff(buff);
                }
            }
        }

        /// <summary>
        /// Counterpart of OnActive: unregisters the weapon and removes the WEAPON-targeted buffs
        /// from the given unit's buff manager.
        /// </summary>
        public virtual void OnDeactive(UnitController uc)
        {
            Share<MessageCenter>.shared.UnRegister(this, false);
            foreach (IBuff buff in this._weaponBuffs)
            {
                if (buff.Target == IBuffTargetEnum.WEAPON)
                {
                    Share<MessageCenter>.shared.UnRegister(buff, false);
                    uc.TheBuffMgr.RemoveBuff(buff);
                }
            }
        }
        
        #endregion
        
        #region 攻击

        public virtual void CastSpecialSkill(UnitController caster)
        {
        }
        
        /// <summary>
        /// A critical hit always uses DamageMax. Otherwise the roll includes both ends because the
        /// integer Random.Range excludes its maximum: 5..8 can give 5, 6, 7 or 8.
        /// </summary>
        protected virtual int GetWeaponOrgDamage(bool critical)
        {
            if (critical)
            {
                return this.DamageMax;
            }

            return UnityEngine.Random.Range(this.DamageMin, this.DamageMax + 1);
        }
        
        /// <summary>
        /// Computes hit damage in two parts. Base part: the roll, plus BASIC buffs, times
        /// TemporaryBoost, plus original-damage passives, plus the enhancement bonus. That sum is
        /// scaled by 1 + multipliers, then flat passive and buff extras are added, and the total is
        /// scaled by the target's injure factor with the fractional carry.
        /// </summary>
        private int CalDamage(UnitController ownerUC, UnitController targetUC, out bool heavy, out BuffMgr.BuffEnum Buff, out int originalDamage)
        {
            if (GameNetWorkMgr.shared.IsMaster)
            {
                Share<MessageCenter>.shared.SendMessage("WEAPON_CAL_DAMAGE_START", ownerUC.UnitInstanceID, targetUC);
            }
            int damage = 0;
            float multiplier = 0f;
            bool enableCritical = false;
            BuffMgr.BuffEnum buffEnum = BuffMgr.BuffEnum.OTHER;
            // Deferred queries over the buff list, grouped by how each buff takes part: critical
            // flag, base additions, multipliers, and flat extras.
            var criticalBuffs = this._weaponBuffs.Where(m => m.Target == IBuffTargetEnum.WEAPON);
            var addtitionalDamageBuffs = this._weaponBuffs.Where(m => m.CalDamageType == IBuffCalDamageType.BASIC);
            var secondarySectionMulBuffs =
                this._weaponBuffs.Where(m => m.CalDamageType == IBuffCalDamageType.MULTIPLIER);
            var otherAdditionalDamageBuffs =
                this._weaponBuffs.Where(m => m.CalDamageType == IBuffCalDamageType.EXTRA || m.CalDamageType == IBuffCalDamageType.DEFAULT);
            // Any single WEAPON-targeted buff with Critical set makes the whole hit critical.
            foreach (var buff in criticalBuffs)
            {
                enableCritical |= buff.Critical;
            }
            damage = this.GetWeaponOrgDamage(enableCritical);
            originalDamage = damage;
            int orgDamageIncreased = 0;
            // Original-damage passives come from Mgr.UC, not ownerUC. Only those returning nonzero
            // are summed and flash their icons.
            foreach (IIncreaseOriginalDamage increaseOriginalDamage in Mgr.UC.ThePassiveSkillMgr.IncreaseOrgDamages)
            {
                int increased = increaseOriginalDamage.GetIncOriginalDamage(ownerUC, targetUC, Mathf.RoundToInt(originalDamage));
                if (increased != 0)
                {
                    orgDamageIncreased += increased;
                    increaseOriginalDamage.FlashIcon();
                }
            }
            // BASIC buffs take the unmodified roll as input, so they do not stack on each other.
            // Each result is rounded before it is added.
            foreach(var buff in addtitionalDamageBuffs)
            {
                var extra = buff.CalDamage(ownerUC, targetUC, originalDamage);
                damage += Mathf.RoundToInt(extra);
                
                if (buffEnum == BuffMgr.BuffEnum.OTHER)
                {
                    buffEnum = buff.BuffType;
                }
            }

            // node1 is the base part. With roll 10, no BASIC buffs, boost 1, no passives and bonus
            // 3, node1 = 13.
            float node1 = Mathf.RoundToInt(damage * this.TemporaryBoost) + orgDamageIncreased + extraDamage;
            // The multiplier starts as the sum of three unit properties on the wielder. Passive
            // ratios and MULTIPLIER buff outputs are added to it below, and each MULTIPLIER buff
            // takes node1 as input.
            multiplier = Mgr.UC.GetUnitProperty("IncreaseBaseDamage", 0f) +
                         Mgr.UC.GetUnitProperty("IncreaseBaseDamageRollCut", 0f) +
                         Mgr.UC.GetUnitProperty("IncreaseAllDamage", 0f);
            foreach (IIncreaseDamage iid in ownerUC.ThePassiveSkillMgr.IncreaseDamages)
            {
                float rate = iid.GetRatio(targetUC);
                if (!Mathf.Approximately(rate, 0f))
                {
                    multiplier += rate;
                    iid.FlashIcon();
                }
            }
            
            foreach(var buff in secondarySectionMulBuffs)
            {
                var extra = buff.CalDamage(ownerUC, targetUC, node1);
                multiplier += extra;
                
                if (buffEnum == BuffMgr.BuffEnum.OTHER)
                {
                    buffEnum = buff.BuffType;
                }
            }
            
            // node2 is the full scale factor. Continuing the example, a total multiplier of 0.2
            // gives node2 = 1.2 and scaledDamage = round(15.6) = 16.
            float node2 = 1f + multiplier;
            int additionalDamage = 0;
            int scaledDamage = Mathf.RoundToInt((float)node1 * node2);
            // Normal-stage passives each see only scaledDamage. The remaining passives run after
            // them and see scaledDamage plus the extras already added, so their order affects the
            // result.
            var passiveSkillOtherAdditionalDamage = Mgr.UC.ThePassiveSkillMgr.ExtraDamages.Where(m=> m.Stage == ExtraDamageStage.Normal);
            foreach (var iid in passiveSkillOtherAdditionalDamage)
            {
                var added = iid.GetExtraDamage(targetUC, scaledDamage);
                if (!Mathf.Approximately(added, 0))
                {
                    additionalDamage += added;
                }
            }
            
            var remainedPassiveSkills = Mgr.UC.ThePassiveSkillMgr.ExtraDamages.Except(passiveSkillOtherAdditionalDamage); 
            foreach (IExtraDamage iid in remainedPassiveSkills)
            {
                var added = iid.GetExtraDamage(targetUC, scaledDamage + additionalDamage);
                if (!Mathf.Approximately(added, 0))
                {
                    additionalDamage += added;
                }
            }
            float rest = 0f;
            // Flat buff extras take node1 as input, or node1 × node2 when their source is
            // WITH_MULTIPLIER. They are summed without rounding.
            foreach(var buff in otherAdditionalDamageBuffs)
            {
                var totalDamage = 0f;
                switch (buff.CalSource)
                {
                    case IBuffCalSource.BASIC:
                        totalDamage = buff.CalDamage(ownerUC, targetUC, node1);
                        break;
                    case IBuffCalSource.WITH_MULTIPLIER:
                        totalDamage = buff.CalDamage(ownerUC, targetUC, node1 * node2);
                        break;
                    default:
                        totalDamage = buff.CalDamage(ownerUC, targetUC, node1);
                        break;
                }

                rest += totalDamage;
                
                if (buffEnum == BuffMgr.BuffEnum.OTHER)
                {
                    buffEnum = buff.BuffType;
                }
            }

            float finalDamage = additionalDamage + rest;
            float added2= 1f + targetUC.GetUnitProperty("IncreaseAllInjure", 0f);
            // Uses the unrounded node1 × node2 here, not scaledDamage. In the example, 15.6 plus
            // no extras with an injure factor of 1 gives 15.6.
            float exactDamage = ((float)node1 * node2 + finalDamage) * added2;
            // Adds the previous hit's fraction. 15.6 deals 15 and carries 0.6, so the next
            // identical hit is 16.2, which deals 16 and carries 0.2.
            float lastRemainder = this._lastDamageRemainder;
            exactDamage += lastRemainder;
            // The cast truncates toward zero, so a negative total carries a negative fraction.
            this._lastDamageRemainder = exactDamage - (int)exactDamage;
            // Negative totals deal 0 damage.
            int dealtDamage = (int)Mathf.Max(exactDamage, 0);
            if (GameNetWorkMgr.shared.IsMaster)
            {
                Share<MessageCenter>.shared.SendMessage("WEAPON_CAL_DAMAGE_END", ownerUC.UnitInstanceID, targetUC);
            }
            // A hit counts as heavy when it is critical or when any flat extra damage was added.
            heavy = enableCritical || finalDamage > 0f;
            Buff = BuffMgr.BuffEnum.OTHER;
            return dealtDamage;
        }

        /// <summary>
        /// Damage is computed and applied only on the network master and only while the target is
        /// alive. Buff application below runs in every case, with originalDamage left at 0 when no
        /// damage was computed.
        /// </summary>
        public virtual void OnHitTarget(UnitController targetUC, GameObject source)
        {
            if (targetUC == null)
            {
                return;
            }
            int originalDamage = 0;
            // Sends the pre-hit message before the HP snapshot and the damage calculation, so
            // listeners can act before the hit is resolved.
            if (GameNetWorkMgr.shared.IsMaster && targetUC.Alive)
            {
                Share<MessageCenter>.shared.SendMessage("UnitAWillBeatUnitB", this.Mgr.UC, targetUC);
                int hpBeforeDamage = targetUC.CurrentHP;
                
                bool isHeavyDamage;
                BuffMgr.BuffEnum buffEnum;
                
                var damage = CalDamage(this.Mgr.UC, targetUC, out isHeavyDamage, out buffEnum, out originalDamage);

                // A shield manager can reduce the computed damage before anything is applied.
                if (targetUC.TheShieldMgr != null)
                {
                    damage = targetUC.TheShieldMgr.Block(damage);
                }

                var @struct = new UnitDamageParam
                {
                    Buff = buffEnum,
                    Extra = isHeavyDamage,
                    Source = this.Mgr.UC,
                    Damage = damage,
                    HpBeforeDamage = hpBeforeDamage,
                    WeaponType = WeaponCategoryName
                };
                    
                // HP is lowered only for positive damage, but the stun and the hit message below
                // still happen when the shield blocks everything.
                if (@struct.Damage > 0)
                {
                    targetUC.CurrentHP -= @struct.Damage;
                }

                // Stuns the target's active action for this weapon's serialized stun duration,
                // when the target has one.
                if (targetUC.ActionMgr != null)
                    if (targetUC.ActionMgr.ActiveActionCategory != null)
                    {
                        targetUC.ActionMgr.ActiveActionCategory.Stun(stunDuration);
                    }
                
                // The kill message follows the hit message and is sent only when this hit left the
                // target dead.
                Share<MessageCenter>.shared.SendMessage("UnitABeatUnitB", @struct, targetUC);
                if (!targetUC.Alive)
                {
                    Share<MessageCenter>.shared.SendMessage("UnitAKillUnitB", @struct, targetUC);
                }
            }

            // Target buffs are applied before owner buffs, and both receive the unmodified roll.
            this.ApplyBuffsOnTarget(targetUC, originalDamage);
            this.ApplyBuffsOnOwner(targetUC, originalDamage);
        }

        protected void PostHitEvent(string sound, GameObject target)
        {
            // Null, empty or whitespace-only sound names post nothing.
            if (!string.IsNullOrWhiteSpace(sound))
            {
                AkSoundEngine.PostEvent(sound, target);
            }
        }

        /// <summary>
        /// Moves the camera toward the normalized offset by distance in 0.03 s steps with a shake
        /// ease. The step is repeated round(duration / 0.03) times: the default gives 1, and 0.1
        /// gives 3.
        /// </summary>
        protected void ShakeCamera(Camera c, Vector3 offset, float distance, float duration = 0.03f)
        {
            var off = c.transform.position + offset.normalized * distance;
            // A duration under 0.015 s rounds to 0 repeats.
            int loops = Mathf.RoundToInt(duration / 0.03f);
            var descr = LeanTween.move(c.gameObject, off, 0.03f);
            descr.setEaseShake();
            descr.setRepeat(loops);
            descr.setOnStart(() =>
            {
                Share<MessageCenter>.shared.SendMessage("WM.SCREENSHAKE.START", null, null);
            });
            descr.setOnComplete(() =>
            {
                Share<MessageCenter>.shared.SendMessage("WM.SCREENSHAKE.END", null, null);
            });
        }

        /// <summary>
        /// 对自己施加的buff
        /// </summary>
        /// <param name="targetUC"></param>
        /// <param name="originalDamage"></param>
        private void ApplyBuffsOnOwner(UnitController targetUC, int originalDamage)
        {
            // Needs a held weapon. Without a manager, unit or buff manager, no owner buffs are
            // applied.
            if (Mgr != null && Mgr.UC != null && Mgr.UC.TheBuffMgr != null)
            {
                var ownerBuffs = this._weaponBuffs.Where(m => m.Target == IBuffTargetEnum.OWNER);
                foreach(var buff in ownerBuffs)
                {
                    // Skips a buff once the wielder already holds MaxBuffCount buffs of its type.
                    if (Mgr.UC.TheBuffMgr.HasBuffType(buff.BuffType) < buff.MaxBuffCount)
                    {
                        // Applies a shallow copy, so the weapon's own buff is not changed by
                        // CalDamage or by the buff manager.
                        var copy = buff.ShallowCopy();
                        copy.CalDamage(Mgr.UC, targetUC, originalDamage);
                        Mgr.UC.TheBuffMgr.AddBuff(copy);
                    }
                }
            }
        }
        
        /// <summary>
        /// 对目标施加的Buff
        /// </summary>
        /// <param name="targetUC"></param>
        /// <param name="originalDamage"></param>
        private void ApplyBuffsOnTarget(UnitController targetUC, int originalDamage)
        {
            // Applies every TARGET buff through ApplyBuffOnTarget. The effect adjustment is
            // requested when the wielder's current weapon index is 2.
            if (targetUC.TheBuffMgr != null)
            {
                var targetBuffs = this._weaponBuffs.Where(m => m.Target == IBuffTargetEnum.TARGET);
                foreach(var buff in targetBuffs)
                {
                    ApplyBuffOnTarget(buff, targetUC, tmp => tmp.CalDamage(Mgr.UC, targetUC, originalDamage), Mgr.UC.Weapons.CurWeaponIndex == 2);
                }

                // Random.value is compared with <=, so a probability of 1 always adds a buff.
                if (UnityEngine.Random.value <= ExtraBuffProbability)
                {
                    // random buff
                    var unappliedBuffs = Enum.GetValues(typeof(BuffMgr.BuffEnum)).Cast<BuffMgr.BuffEnum>().TakeWhile(m => (int) m < 1024).Except(this._weaponBuffs.Select(x => x.BuffType));
                    // Candidate types come from the enum in declaration order, stopping at the
                    // first value of 1024 or more, minus the types the weapon already has. Buff
                    // data entries whose grade is not WHITE and whose buff has one of those types
                    // are eligible.
                    var buffs = BuffDataProviderMgr.shared.GetBuffs(m => m != WeaponGradeEnum.WHITE).Select(m => m.Buff).Where(m => m != null && unappliedBuffs.Contains(m.BuffType));
                    if (buffs.Count() > 0)
                    {
                        // Picks one eligible buff uniformly. It still has to pass the TARGET and
                        // count check inside ApplyBuffOnTarget.
                        var mul = buffs.ElementAt(UnityEngine.Random.Range(0, buffs.Count()));
                        ApplyBuffOnTarget(mul, targetUC, tmp => tmp.CalDamage(Mgr.UC, targetUC, originalDamage), Mgr.UC.Weapons.CurWeaponIndex == 2);
                    }
                }
            }
        }

        /// <summary>
        /// Gate for all target buffs: the buff must target TARGET, and the unit must hold fewer
        /// than MaxBuffCount of its type. The unit must have a buff manager.
        /// </summary>
        public static void ApplyBuffOnTarget(IBuff buff, UnitController uc, Action<IBuff> handler, bool modifyBuff)
        {
            if (buff.Target == IBuffTargetEnum.TARGET && uc.TheBuffMgr.HasBuffType(buff.BuffType) < buff.MaxBuffCount)
            {
                // The handler runs on the copy after the optional AdjustEffect and before it is
                // added, so the calculated effect is in place when the buff manager receives it.
                var copy = buff.ShallowCopy();
                if (modifyBuff)
                {
                    copy.AdjustEffect(1f);
                }
                handler(copy);
                uc.TheBuffMgr.AddBuff(copy);

                // The second add uses the same copy after raising its cap by one, so the count
                // check inside the buff manager can accept it.
                if (WeaponBase.OnePlusBuff)
                {
                    copy.MaxBuffCount++;
                    uc.TheBuffMgr.AddBuff(copy);
                    OnBuffPlus?.Invoke();
                }
            }
        }

        public void OnConsume()
        {
        }

        #endregion
        
        #region 所属关系相关

        /// <summary>
        /// Adds the weapon to TriggerUnitController's weapons at the given index, then parents each
        /// buff to Mgr.UC's buff manager, so Mgr must be set by then. The weapon object is then
        /// hidden and attached under the unit.
        /// </summary>
        public void AssignToUnit(int index)
        {
            TriggerUnitController.Weapons.AddWeapon(this, index);
            foreach (var b in this._weaponBuffs)
            {
                b.Parent = this.Mgr.UC.TheBuffMgr;
                b.OnPickUp();
            }

            // Deactivates the weapon before parenting it, so the ground pickup stops rendering and
            // stops running Update.
            gameObject.SetActive(false);
            transform.SetParent(TriggerUnitController.transform);
        }

        /// <summary>
        /// Completes a pickup: assigns the weapon, tells the unit's behavior tree, offers the
        /// hammer tutorial for "Hammer" weapons, offers the weapon-change tutorial, and broadcasts
        /// PLAYER_PICKUP.
        /// </summary>
        public void Pickup(int exchangeIndex)
        {
            this.AssignToUnit(exchangeIndex);
            UnitBehaviorTreeMsgCenter ubtmc = TriggerUnitController.GetComponent<UnitBehaviorTreeMsgCenter>();
            if (ubtmc !=  null)
            {
                ubtmc.PostAIMessage("Pickup", new List<object>());
            }
            if (CategoryName.Equals("Hammer"))
            {
                PlayerIntroduction.TryTutorial(PlayerIntroduction.Category.HammerBreakStone, "HammerBreakStone", transform.position);
            }
            PlayerIntroduction.TryTutorial(PlayerIntroduction.Category.ChangeWeapon, "Tutorial2", transform.position);
            Share<MessageCenter>.shared.SendMessage("PLAYER_PICKUP", this, null);
        }

        /// <summary>
        /// When the unit already has more than one weapon, this opens the detail tooltip so the
        /// player can choose a swap, and nothing happens if no tooltip exists. Otherwise the weapon
        /// is taken directly with index −1.
        /// </summary>
        public virtual void OnPickUp()
        {
			if (TriggerUnitController.Weapons.CurrentWeaponCount() > 1)
			{
				var ip = TriggerUnitController.GetComponentInChildren<ItemPick>();
				var panel = FindObjectOfType<UIWeaponDetailToolTip>();
				if (panel)
				{
					panel.CallPanel(gameObject, ip);
				}
			} 
			else
			{
				this.Pickup(-1);
			}
        }

        /// <summary>
        /// Hands every buff the current wielder before it runs its drop logic. Each buff's failure
        /// is caught separately, so one bad buff does not stop the rest. Mgr is cleared only after
        /// the loop, because the loop reads it.
        /// </summary>
        public virtual void OnDropOff()
        {
            foreach (IBuff b in this._weaponBuffs)
            {
                try
                {
                    b.Parent.UC = this.Mgr.UC;
                    b.OnDropOff();
                }
                catch (Exception)
                {
                }
            }
            this.Mgr = null;
        }
        
        #endregion
        
        #region debug
        
        /// <summary>
        /// Snapshot of the weapon for saving: prefab name, enhance count and enhancement buffs cast
        /// to BuffProperties. A failed cast is logged.
        /// </summary>
        public WeaponStats GetWeaponStats()
        {
            WeaponStats item = new WeaponStats();
            item.PrefabName = this.name;
            item.EnhanceCount = this.EnhancedCount;
            item.Buffs = this.ExtraBuffs.Cast<BuffProperties>().ToArray();
            
            try
            {
                item.Buffs = this.ExtraBuffs.Cast<BuffProperties>().ToArray();
            }
            catch (Exception e)
            {
                Debug.LogError("failed to save weapon stats:\n" + e.Message);
            }

            // Strips the "(Clone)" suffix that Instantiate adds, so the saved name matches the
            // prefab. A name that begins with it is left unchanged because the check requires
            // index > 0.
            int index = this.name.IndexOf("(Clone)", StringComparison.OrdinalIgnoreCase);
            if (index > 0)
            {
                item.PrefabName = this.name.Remove(index).TrimEnd();
            }
            return item;
        }
        
        #endregion
    }
}
