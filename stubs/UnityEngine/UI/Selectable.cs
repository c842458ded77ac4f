// Stand-in for UnityEngine.UI's selectables (Selectable, Button, Toggle, ToggleGroup, Slider, Scrollbar): submit and
// click events press or flip them, toggles keep their group's one-on rule, and values raise their events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour, IPointerExitHandler
    {
        [SerializeField] bool m_Interactable = true;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public Animator animator { get { return GetComponent<Animator>(); } }

        // Unity also asks the CanvasGroups above the object.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            // Every enabled CanvasGroup up to the root is checked. Unity stops climbing at a group
            // with ignoreParentGroups set, which this stub ignores.
            for (var t = transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.interactable) return false;
            return true;
        }

        public virtual void OnPointerExit(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        void Press() { if (isActiveAndEnabled && IsInteractable()) m_OnClick.Invoke(); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        /// <summary>
        /// Never drawn or faded here: Unity's Toggle fades this graphic's alpha to match isOn, but
        /// this stub leaves it untouched.
        /// </summary>
        public Graphic graphic;
        [SerializeField] ToggleGroup m_Group;
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;

        public bool isOn { get { return m_IsOn; } set { Set(value); } }
        public ToggleGroup group { get { return m_Group; } set { JoinGroup(value, true); } }

        void Set(bool value)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            // In an active group a toggle turns the others off, and the last one on stays on unless the group allows none.
            // As in Unity, a toggle or group whose OnEnable has not run yet (e.g. during a parent's Awake) is not active.
            if (m_Group != null && m_Live && m_Group.m_Live && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
            {
                m_IsOn = true;
                m_Group.NotifyToggleOn(this);
            }
            onValueChanged.Invoke(m_IsOn);
        }

        void JoinGroup(ToggleGroup newGroup, bool keep)
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            if (keep) m_Group = newGroup;
            if (newGroup != null && m_Live)
            {
                newGroup.RegisterToggle(this);
                if (m_IsOn) newGroup.NotifyToggleOn(this);
            }
        }

        bool m_Live;
        internal override void OnEngineEnable() { m_Live = true; JoinGroup(m_Group, false); }
        internal override void OnEngineDisable() { m_Live = false; JoinGroup(null, false); }

        void Flip() { if (isActiveAndEnabled && IsInteractable()) isOn = !isOn; }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Flip(); }
        public virtual void OnSubmit(BaseEventData eventData) { Flip(); }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff;
        readonly List<Toggle> m_Toggles = new List<Toggle>();
        internal bool m_Live;

        internal override void OnEngineEnable() { m_Live = true; }
        internal override void OnEngineDisable() { m_Live = false; }

        public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

        internal void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
        internal void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }

        internal void NotifyToggleOn(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle)) throw new ArgumentException("Toggle " + toggle + " is not part of ToggleGroup " + this);
            foreach (var t in m_Toggles.ToArray())
                if (t != toggle) t.isOn = false;
        }

        public bool AnyTogglesOn() { return m_Toggles.Any(t => t.isOn); }

        public void SetAllTogglesOff()
        {
            bool keep = m_AllowSwitchOff;
            m_AllowSwitchOff = true;
            foreach (var t in m_Toggles.ToArray()) t.isOn = false;
            m_AllowSwitchOff = keep;
        }

        // On start a group that must have one toggle on gets its first one on (and only one).
        void Start()
        {
            var on = m_Toggles.FirstOrDefault(t => t.isOn);
            if (on != null) { foreach (var t in m_Toggles) if (t != on && t.isOn) t.isOn = false; }
            else if (!m_AllowSwitchOff && m_Toggles.Count > 0) m_Toggles[0].isOn = true;
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable] public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] float m_Value;
        [SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();

        public float value
        {
            get { return m_Value; }
            // Unity's Scrollbar also has size and numberOfSteps and rounds the value to the steps.
            // This stub only clamps to 0..1 and raises the event on a change.
            set { float v = Mathf.Clamp01(value); if (v == m_Value) return; m_Value = v; m_OnValueChanged.Invoke(v); }
        }
        public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
    }

    // The game's sliders all run over Unity's default range, 0 to 1.
    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public float value
        {
            get { return m_Value; }
            // There is no minValue, maxValue or wholeNumbers, so the value is always clamped to
            // 0..1 and never rounded, where Unity's Slider uses its configured range.
            set { float v = Mathf.Clamp01(value); if (v == m_Value) return; m_Value = v; m_OnValueChanged.Invoke(v); }
        }
        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
    }
}
