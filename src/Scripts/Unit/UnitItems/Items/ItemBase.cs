/*
 * Base behaviour for an item a unit can pick up. Awake configures it from its database id, sets
 * the starting count and cooldown, and adds a floating count label. OnPickUp or CoPickUp then
 * hands the item to the picking unit's item manager, and the OnConsumeBtn methods are the hooks
 * that subclasses override to use the item. A cooldown ease drives StartCD, ResetCD and IsReady,
 * which broadcast ITEM_COOL_DOWN_FINISH at most once per started cooldown. Tooltip panels are
 * built from the localized title and description, tracked in currentInfoPanels, refreshed on a
 * language change and destroyed along with the item.
 */
using Mivador;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using UnityEngine;

namespace NorviLor
{
    public class ItemBase : MonoBehaviour, IItemPickUp, IItem, IOwnable
    {
        #region 静态
        private static GameObject _PanelTolltipPrefab;
        /// <summary>
        /// The single tooltip that Highlight creates on first use and then reuses; after creation
        /// only its position and active state change.
        /// </summary>
        private GameObject _PanelTooltipInstance;
        /// <summary>
        /// The language suffix that the cached description is compared against; only
        /// UpdateInfoPanelOnLangChanged assigns it.
        /// </summary>
        protected string currentSuffix;
        #endregion

        #region 通用
        /// <summary>
        /// Cache that the Description getter fills; it stays empty until the getter has built a
        /// text for it.
        /// </summary>
        private string description = string.Empty;
        [Header("道具描述标题")]
        public string ItemDescriptionTitle;
        [Header("道具描述")]
        [TextArea]
        public string ItemDescription;
        [Header("道具ID")]
        public string ID;
        [Header("是否显示提示题")]
        public bool ShowItemFlag = true;
        public Sprite ItemIcon;
        /// <summary>
        /// Exposed unchanged as EnergyCount.
        /// </summary>
        [Header("该道具所需的力比多")]
        public int EnergyValue = 2;
        /// <summary>
        /// Copied into PickUpPriority in Awake, so changes made after Awake are not seen through
        /// PickUpPriority.
        /// </summary>
        [Header("道具拾取优先级")]
        public int ItemPickUpPriority = 50;
        public int price = 50;
        /// <summary>
        /// The upper bound for Count only when IgnoreMaxCount is false; because that flag returns
        /// true, Count is capped at 999 instead.
        /// </summary>
        [Header("最大数量")]
        [ItemConfig(Param = "数量")]
        public int ItemCountOrg;
        [SerializeField]
        private int dbId;

        /// <summary>
        /// Becomes the starting Count in Awake; UpdateCount overwrites it together with Count.
        /// </summary>
        [Header("单次捡起数量")]
        public int PickupCount = 1;
        /// <summary>
        /// Shown in the tooltip's cooldown line; the live CD is set to 0.1 in Awake because
        /// IgnoreCD returns true.
        /// </summary>
        public float CDOrg = 5;
        public int amountPerBuy = 1;
        #endregion

        #region 默认实现
        /// <summary>
        /// 当前语言后缀
        /// </summary>
        public string CurrentSuffix { get { return currentSuffix; } }

        /// <summary>
        /// 是否可装备
        /// </summary>
        public bool Equippable { get { return true; } }

        /// <summary>
        /// 捡起道具的单位
        /// </summary>
        public SeldaVan.UnitController TriggerUnitController { get; set; }
        public SeldaVan.UnitController UC { get { return TriggerUnitController; } }

        /// <summary>
        /// 是否可以无视最大数量
        /// </summary>
        public static bool IgnoreMaxCount { get { return true; } }
        /// <summary>
        /// Both flags are fixed to true, so Count clamps to 0..999, Awake sets CD to 0.1 instead of
        /// CDOrg, and StartCD skips the ItemColdDown unit property.
        /// </summary>
        public static bool IgnoreCD { get { return true; } }

        /// <summary>
        /// 力比多
        /// </summary>
        public int EnergyCount { get { return EnergyValue; } }

        /// <summary>
        /// 图标
        /// </summary>
        public Sprite Icon { get { return ItemIcon; } }

        /// <summary>
        /// 道具ID
        /// </summary>
        public string ItemID { get { return ID; } private set { ID = value; } }

        /// <summary>
        /// 冷却时间
        /// </summary>
        public float CD { get; set; }

        private int _count;
        /// <summary>
        /// 当前数量
        /// </summary>
        public int Count
        {
            get { return _count; }
            set
            {
                // Clamps before storing, e.g. setting 1200 stores 999 and setting -3 stores 0.
                // Listeners receive the value as requested together with ItemCountOrg, not the
                // clamped value that was stored.
                _count = IgnoreMaxCount ? Mathf.Clamp(value, 0, 999) : Mathf.Clamp(value, 0, ItemCountOrg);
                OnCountChanged?.Invoke(value, ItemCountOrg);
            }
        }

        // 释放消耗数量
        public int _consumeCount = 1;
        public int consumeCount { get { return _consumeCount; } set { _consumeCount = value; } }

        /// <summary>
        /// 拾取优先级
        /// </summary>
        public int PickUpPriority { get; protected set; }

        /// <summary>
        /// 介绍
        /// </summary>
        public string Description
        {
            // Rebuilds when the cache is empty or the language suffix differs from currentSuffix.
            // If the localized text has a <color=#hex> tag closed by </color>, the cache becomes
            // the full text, a line break, and the colored span repeated in SpecialColor with a "*
            // " prefix; e.g. "Deals <color=#ff0000>fire</color> damage" gains a second line "*
            // fire" in SpecialColor.
            get
            {
                if (string.IsNullOrEmpty(description) || currentSuffix != LocalizeUtil.Suffix)
                {
                    var postfix = LocalizeUtil.Suffix;

                    // 使用正则表达式匹配以 <color= 开头并包含 > 的字符串
                    var full = LocalizeUtil.GetLocalized("item", "desc_" + postfix, "id", DbId.ToString());
                    var matchResult = Regex.Match(full, @"<color=#[0-9A-Fa-f]+>");
                    if (matchResult.Success)
                    {
                        // 构建结果字符串
                        System.Text.StringBuilder writer = new System.Text.StringBuilder();
                        
                        writer.AppendLine(full);

                        // 追加 SpecialColor
                        int endIndex = full.IndexOf("</color>", matchResult.Index);

                        // With an opening tag but no closing tag after it, the cache is left as it
                        // was, so the getter returns the earlier text or falls back to
                        // ItemDescription.
                        if (endIndex > matchResult.Index)
                        {
                            // 截取 <color=XXXXXX> 和 </color> 之间的子字符串
                            int sidx = matchResult.Index + matchResult.Value.Length;
                            string color = full.Substring(sidx, endIndex - sidx);
                            writer.Append("<color=#" + SpecialColor + ">* " + color + "</color>");
                            description = writer.ToString();
                        }
                    }
                    else
                    {
                        description = full;
                    }
                }

                // Empty localized text falls back to the ItemDescription set in the inspector.
                if(!string.IsNullOrEmpty(description))
                {
                    return description;
                }

                return ItemDescription;
            }
        }
        public const string SpecialColor = "F8A43C";


        /// <summary>
        /// 冷却时间(剩余)百分比
        /// </summary>
        public float Percent { get { return _ease.Percentage; } }

        /// <summary>
        /// 是否准备就绪
        /// </summary>
        public bool IsReady
        {
            // Reading this has a side effect: the first read after a cooldown started by StartCD
            // has finished broadcasts ITEM_COOL_DOWN_FINISH and clears doOnce, so later reads only
            // report the state.
            get
            {
                if(doOnce && _ease.IsFinished)
                {
                    Share<MessageCenter>.shared.SendMessage("ITEM_COOL_DOWN_FINISH");
                    doOnce = false;
                }
                return _ease.IsFinished;
            }
        }

        /// <summary>
        /// Set by StartCD and cleared once the finish message is sent, which limits the message to
        /// one per cooldown.
        /// </summary>
        bool doOnce = false;
        public string Title
        {
            // Uses the localized name keyed by DbId while a database is active, and the inspector
            // title otherwise.
            get { return DbUtil.active != null ? LocalizeUtil.GetLocalized("item", "name_" + LocalizeUtil.Suffix, "id", DbId.ToString()) : ItemDescriptionTitle; }
        }

        private SCB.SCBEase _ease = new SCB.SCBEase();
        /// <summary>
        /// Cancels the running cooldown and, if a finish message is still pending, sends it at once
        /// so that listeners see the item as ready.
        /// </summary>
        public void ResetCD()
        {
            _ease.Cancel();
            if (doOnce)
            {
                Share<MessageCenter>.shared.SendMessage("ITEM_COOL_DOWN_FINISH");
                doOnce = false;
            }
        }

        public void StartCD()
        {
            // With IgnoreCD true the time is CD unchanged; otherwise CD is stretched by the
            // owner's ItemColdDown property, e.g. 5 s with 0.2 gives 6 s. Mgr is read only on that
            // second branch.
            var time = IgnoreCD ? CD : (CD) * (1 + Mgr.UC.GetUnitProperty("ItemColdDown", 0));
            doOnce = true;
            // A zero or negative time leaves the ease as it was, but doOnce is still set, so
            // IsReady sends the finish message as soon as the ease reports it has finished.
            if (time > 0)
            {
                _ease.Cancel();
                _ease.StartEasing(time);
            }
            this.OnFlashImage?.Invoke();
        }

        /// <summary>
        /// I切换Mgr时修改的变量
        /// </summary>
        public SeldaVan.UnitItemMgr Mgr { get; set; }

        /// <summary>
        /// 对应的Prefab的Gameobject
        /// </summary>
        protected GameObject item_gameobject;
        public GameObject ItemGameObject
        {
            get
            {
                // Falls back on first access to this component's own GameObject when nothing has
                // been assigned.
                if (item_gameobject == null)
                {
                    item_gameobject = this.gameObject;
                }
                return item_gameobject;
            }
            set
            {
                item_gameobject = value;
            }
        }

        /// <summary>
        /// 是否发送拾取消息
        /// </summary>
        public bool PostPlayerPickupMessage { get; set; }
        #endregion

        #region 列表参数
        public int DbId { get { return dbId; } }
        /// <summary>
        /// 是否耗尽
        /// </summary>
        public virtual bool UsedUp { get { return Count == 0; } }

        /// <summary>
        /// 是否显示UI
        /// </summary>
        protected virtual bool ShowCountTip { get { return true; } }
        #endregion

        /// <summary>
        /// Quatity
        /// </summary>
        public System.Nullable<int> Quatity { get; set; }

        #region 要被重写的部分
        /// <summary>
        /// Order matters here: Configure runs with dbId before the other fields are copied, and
        /// Count is set from PickupCount before CreateCountText reads it for the label. The
        /// language-change registration made here is undone in OnDestroy.
        /// </summary>
        protected virtual void Awake()
        {
            ItemConfigAttribute.Configure(this, dbId);

            CD = IgnoreCD ? 0.1f : CDOrg;
            ItemGameObject = this.gameObject;
            Count = PickupCount;
            ItemID = ID;
            PickUpPriority = ItemPickUpPriority;

            PostPlayerPickupMessage = true;
            Share<MessageCenter>.shared.Register("UI_CHANGE_LANGUAGE_SETTINGS", UpdateInfoPanelOnLangChanged);

            if (ShowCountTip)
            {
                // Because IgnoreMaxCount is true, the label is created whenever ShowCountTip
                // allows it.
                if (ItemCountOrg > 0 || IgnoreMaxCount)
                {
                    CreateCountText();
                }
            }
        }

        public event Action<int, int> OnCountChanged;
        public event Action<Color> OnFlashColor;
        public event Action OnFlashImage;

        /// <summary>
        /// Replaces every subscriber with a no-op delegate, which drops earlier handlers while
        /// keeping the events non-null.
        /// </summary>
        public void ClearCoverFlowEvent()
        {
            this.OnCountChanged = (int i, int i2) => { };
            this.OnFlashColor = (Color c) => { };
            this.OnFlashImage = new Action(() => { });
        }

        /// <summary>
        /// 生成数量显示文本
        /// </summary>
        private void CreateCountText()
        {
            GameObject textobj = Resources.Load<GameObject>("UI/PickupItemCountSimple");
            // When the label prefab is not found in Resources, no label is created and nothing
            // else happens.
            if (!textobj)
                return;
            GameObject text = GameObject.Instantiate(textobj) as GameObject;
            text.transform.SetParent(this.transform);
            text.transform.localPosition = new Vector3(0.2f, -0.2f, 0f);
            TextMesh[] textMeshList = text.GetComponentsInChildren<TextMesh>();
            foreach (TextMesh tm in textMeshList)
            {
                if (!tm)
                    continue;
                // Shows Count as it is at creation; later changes reach the label only through
                // UpdateCount.
                tm.text = string.Format("{0}", Count);
                tm.GetComponent<Renderer>().sortingLayerName = "AboveUnit";
            }
        }

        /// <summary>
        /// Writes the number to every TextMesh under the item, then sets PickupCount and Count. The
        /// label shows the number as given, while Count is clamped to 0..999.
        /// </summary>
        public void UpdateCount(int count)
        {
            TextMesh[] textMeshList = this.GetComponentsInChildren<TextMesh>();
            for (int i = 0; i < textMeshList.Length; i++)
            {
                textMeshList[i].text = string.Format("{0}", count);
            }
            this.Count = this.PickupCount = count;
        }

        public void FlashColor(Color color)
        {
            OnFlashColor?.Invoke(color);
        }

        /// <summary>
        /// 只有这个函数需要（按下）返回，
        /// </summary>
        /// <returns></returns>
        public virtual bool OnConsumeBtnDown()
        {
            return true;
        }
        public virtual bool OnConsumeBtnUp()
        {
            return true;
        }
        /// <summary>
        /// The default cancel returns false; the default press and release hooks above return true.
        /// </summary>
        public virtual bool OnConsumeBtnCancel() { return false; }

        /// <summary>
        /// 严格来说是播完动画结束释放
        /// </summary>
        /// <param name="w"></param>
        /// <param name="l"></param>
        protected virtual void OnThrowConsume(object w = null, object l = null)
        {
            // Handles SYSTEM_PLAYER_THROW_ITEM_CONFIRM, which PickUpCommonItems registers before
            // it posts a throw. A message for another unit is ignored; otherwise the handler tells
            // the item manager that the animation finished and unregisters itself, so each
            // registration completes one throw.
            if (w as SeldaVan.UnitController != UC)
            {
                return;
            }
            UC.Items.ItemConsumeAnimationComplete(this);
            Share<MessageCenter>.shared.UnRegister("SYSTEM_PLAYER_THROW_ITEM_CONFIRM", OnThrowConsume);
        }

        /// <summary>
        /// TriggerUnitController must be set before this runs. The method hides the item, moves it
        /// under the unit, and posts a Pickup AI message with empty args if the unit has a message
        /// center. It then broadcasts PLAYER_PICKUP and either destroys the item or adds it to the
        /// unit's items.
        /// </summary>
        public virtual void OnPickUp()
        {
            this.ItemGameObject.SetActive(false);
            if(Equippable)
            {
                transform.SetParent(TriggerUnitController.transform);
            }
            if (this.PostPlayerPickupMessage)
            {
                var msgcenter = TriggerUnitController.GetComponent<SeldaVan.UnitBehaviorTreeMsgCenter>();
                if (msgcenter != null)
                {
                    var args = new System.Collections.Generic.List<object>();
                    msgcenter.PostAIMessage("Pickup", args);
                }
            }

            Share<MessageCenter>.shared.SendMessage("PLAYER_PICKUP");

            if (DestroyAfterPickup)
            {
                GameObject.Destroy(this.gameObject);
            }
            else
            {
                TriggerUnitController.Items.AddItem(this, true);
            }
            // Runs after Destroy as well as after AddItem; Unity removes a destroyed object only
            // at the end of the frame, so this assignment still takes place.
            this.Mgr = TriggerUnitController.Items;
        }

        /// <summary>
        /// Coroutine version of the pick-up. It sets the owner before OnPickUp uses it, moves the
        /// item under the unit's ItemPick child when one exists, and after 1.5 seconds calls
        /// AddItem again with false, so the item is passed to AddItem once with true and once with
        /// false.
        /// </summary>
        public IEnumerator CoPickUp(SeldaVan.UnitController unit)
        {
            TriggerUnitController = unit;
            OnPickUp();

            var pick = unit.GetComponentInChildren<ItemPick>();
            if (pick)
            {
                this.transform.SetParent(pick.transform);
            }

            yield return new WaitForSeconds(1.5f);

            unit.Items.AddItem(this, false);
        }

        /// <summary>
        /// Undoes the registration made in Awake and destroys the tooltip panels that are still
        /// alive; Unity's null check skips panels that were already destroyed elsewhere.
        /// </summary>
        protected virtual void OnDestroy()
        {
            Share<MessageCenter>.shared.UnRegister("UI_CHANGE_LANGUAGE_SETTINGS", UpdateInfoPanelOnLangChanged);
            for (int i = 0; i < currentInfoPanels.Count; ++i)
            {
                if (currentInfoPanels[i])
                {
                    GameObject.Destroy(currentInfoPanels[i].gameObject);
                }
            }

            currentInfoPanels.Clear();
        }

        /// <summary>
        /// 被丢弃时
        /// </summary>
        public virtual void OnDropOff() { }
        /// <summary>
        /// 是否播放拾起动画
        /// </summary>
        public virtual bool ShowSfx { get { return false; } }
        /// <summary>
        /// 是否在捡起之后销毁
        /// </summary>
        public virtual bool DestroyAfterPickup { get { return false; } }
        #endregion

        #region 新增设置
        /// <summary>
        /// 高亮方式
        /// </summary>
        public HighlightMode HighlightMode { get; } = HighlightMode.OutlineFilled;
        public virtual Renderer Renderer { get; protected set; }
        #endregion

        /// <summary>
        /// Accepts a collider only when its root object is both on the PlayerUnit layer and tagged
        /// Player.
        /// </summary>
        private bool IsValidPlayer(Collider2D other)
        {
            // 如果是Player可以捡起来
            Transform mylayer = other.transform.root;
            if (mylayer.gameObject.layer == LayerMask.NameToLayer("PlayerUnit") &&
                mylayer.gameObject.tag == "Player")
            {
                return true;
            }
            return false;
        }

        #region 描述界面

        /// <summary>
        /// 当前显示的描述面板
        /// </summary>
        protected List<UIPanelItemTooltips> currentInfoPanels = new List<UIPanelItemTooltips>();

        /// <summary>
        /// 得到界面面板
        /// </summary>
        /// <returns></returns>
        public UIPanelItemTooltips CreateInfoPanel(string path = "UI/CommonItemDescription")
        {
            // If no prefab is found at the path, obj is null and the next line throws.
            var obj = Resources.Load(path) as GameObject;

            return CreateInfoPanel(obj.GetComponentInChildren<UIPanelItemTooltips>());
        }


        /// <summary>
        /// 道具Tooltip显示的位置高度
        /// </summary>
        public const float PanelOffsetY = 1.2f;

        /// <summary>
        /// 得到界面面板
        /// </summary>
        /// <returns></returns>
        public UIPanelItemTooltips CreateInfoPanel(UIPanelItemTooltips prefab)
        {
            // Fills the new panel with the icon, title and description, removes list entries that
            // were destroyed outside this class, and then tracks the panel so that language
            // changes and OnDestroy reach it.
            var panel = GameObject.Instantiate(prefab);
            if (panel)
            {
                panel.UpdateContent(ItemIcon, Title, UpdateItemDescription(), true);
                // i advances only when nothing is removed, because RemoveAt shifts the next entry
                // into slot i; e.g. [A, dead, dead, B] becomes [A, B] in four passes.
                for (int i = 0; i < currentInfoPanels.Count;)
                {
                    // 自动清除可能被外部直接摧毁的面板
                    if (currentInfoPanels[i] == null)
                    {
                        currentInfoPanels.RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
                currentInfoPanels.Add(panel);
            }

            return panel;
        }

        /// <summary>
        /// 创建提示面板时更新描述
        /// </summary>
        protected virtual string UpdateItemDescription()
        {
            // With IgnoreCD true this returns only Description. Otherwise it appends a line such
            // as "<cooldown label>: 5 <seconds label>" for a CDOrg of 5, with both labels looked
            // up by their Chinese keys.
            var postfix = LocalizeUtil.Suffix;
            string CD = LocalizeUtil.GetLocalized("localization", postfix, "cn", "冷却时间");
            string second = LocalizeUtil.GetLocalized("localization", postfix, "cn", "秒");
            String local = IgnoreCD ? Description : Description + string.Format("\n {2}: {0} {1}", CDOrg, second, CD);
            return local;
        }

        /// <summary>
        /// 接受消息，修改文本内容
        /// </summary>
        /// <param name="w"></param>
        /// <param name="l"></param>
        [OnMessage("UI_CHANGE_LANGUAGE_SETTINGS")]
        protected void UpdateInfoPanelOnLangChanged(object w = null, object l = null)
        {
            if (currentInfoPanels == null || currentInfoPanels.Count == 0)
            {
                return;
            }

            for (int i = 0; i < currentInfoPanels.Count; ++i)
            {
                if (currentInfoPanels[i] != null)
                {
                    currentInfoPanels[i].UpdateContent(ItemIcon, Title, UpdateItemDescription(), false);
                }
            }
            // Set after the panels are rebuilt. Description compared against the old suffix during
            // the refresh above, so its cache was already rebuilt for the new language; this line
            // records which suffix the cache now holds.
            currentSuffix = LocalizeUtil.Suffix;
        }

        public bool Highlight(bool focus)
        {
            // Unity's bool check makes a destroyed item return false; a live item returns true
            // even when ShowItemFlag keeps the tooltip off.
            if (this)
            {
                if (ShowItemFlag == true)
                {
                    // The tooltip is built once and parented to the world-space canvas. Each call
                    // then moves it to PanelOffsetY units above the item and shows or hides it
                    // according to focus.
                    if (_PanelTooltipInstance == null && this.gameObject)
                    {
                        _PanelTooltipInstance = CreateInfoPanel("UI/CommonItemDescription").gameObject;
                        _PanelTooltipInstance.transform.SetParent(CurrentBaseT<WorldSpaceCanvas>.current.transform);
                        _PanelTooltipInstance.transform.position = new Vector3(transform.position.x, transform.position.y + PanelOffsetY, transform.position.z);
                    }
                    if (_PanelTooltipInstance)
                    {
                        _PanelTooltipInstance.transform.position = new Vector3(transform.position.x, transform.position.y + PanelOffsetY, transform.position.z);
                        _PanelTooltipInstance.SetActive(focus);
                    }
                }

                return true;
            }

            return false;
        }


        /// <summary>
        /// Posts a Throw AI message whose args are, in order, target position, prefab, pickAnim and
        /// preAnim. It returns false without posting when the owning unit has no behaviour-tree
        /// message center.
        /// </summary>
        protected bool PostThrowEvent(Vector3 pos, GameObject prefab, bool pickAnim = false, bool preAnim = false)
        {
            var msgcenter = this.UC.GetComponent<SeldaVan.UnitBehaviorTreeMsgCenter>();
            if (msgcenter == null)
            {
                return false;
            }
            var args = new System.Collections.Generic.List<object>();
            args.Add(pos);
            args.Add(prefab);
            args.Add(pickAnim);
            args.Add(preAnim);
            msgcenter.PostAIMessage("Throw", args);
            return true;
        }
        #endregion
    }
}
