// Stand-in for UnityEngine.EventSystems: the selected object, event data, the handler interfaces and
// ExecuteEvents, which calls a handler on every component of an object implementing it.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
    }

    public enum MoveDirection { Left = 0, Up = 1, Right = 2, Down = 3, None = 4 }

    public abstract class AbstractEventData
    {
        protected bool m_Used;
        public virtual void Use() { m_Used = true; }
        public virtual bool used { get { return m_Used; } }
    }

    public class BaseEventData : AbstractEventData
    {
        /// <summary>
        /// The event system is dropped here, while Unity's event data keeps it to report the
        /// current input module and selected object.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { moveDir = MoveDirection.None; }
        public Vector2 moveVector { get; set; }
        public MoveDirection moveDir { get; set; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public int clickCount { get; set; }
        public InputButton button { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
    public interface IUpdateSelectedHandler : IEventSystemHandler { void OnUpdateSelected(BaseEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if (!(data is T t)) throw new ArgumentException("Invalid type: " + data.GetType() + " passed to event expecting " + typeof(T));
            return t;
        }

        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, d) => h.OnSubmit(d);
        public static EventFunction<ICancelHandler> cancelHandler { get; } = (h, d) => h.OnCancel(d);
        public static EventFunction<IMoveHandler> moveHandler { get; } = (h, d) => h.OnMove(ValidateEventData<AxisEventData>(d));
        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);
        public static EventFunction<IUpdateSelectedHandler> updateSelectedHandler { get; } = (h, d) => h.OnUpdateSelected(d);
        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));

        // Only active and enabled components receive events, as in Unity.
        static List<T> Handlers<T>(GameObject target) where T : IEventSystemHandler
        {
            var list = new List<T>();
            if (target == null || !target.activeInHierarchy) return list;
            foreach (var c in target.GetComponents<Component>())
                if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) list.Add(h);
            return list;
        }

        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = Handlers<T>(target);
            foreach (var h in handlers)
            {
                try { functor(h, eventData); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

    }

    [DisallowMultipleComponent]
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        [SerializeField] GameObject m_FirstSelected;
        [SerializeField] bool m_sendNavigationEvents = true;
        GameObject m_CurrentSelected;
        bool m_SelectionGuard;

        public static EventSystem current
        {
            get { s_Systems.RemoveAll(s => s == null); return s_Systems.Count > 0 ? s_Systems[0] : null; }
            set { if (value == null) return; s_Systems.Remove(value); s_Systems.Insert(0, value); }
        }

        public bool sendNavigationEvents { get { return m_sendNavigationEvents; } set { m_sendNavigationEvents = value; } }
        public GameObject firstSelectedGameObject { get { return m_FirstSelected; } set { m_FirstSelected = value; } }
        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }
        public bool alreadySelecting { get { return m_SelectionGuard; } }

        // Sends OnDeselect to the old object and OnSelect to the new one.
        public void SetSelectedGameObject(GameObject selected)
        {
            var data = new BaseEventData(this);
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            if (selected == m_CurrentSelected) { m_SelectionGuard = false; return; }
            ExecuteEvents.Execute(m_CurrentSelected, data, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, data, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }

        void OnEnable() { if (!s_Systems.Contains(this)) s_Systems.Add(this); }
        void OnDisable() { s_Systems.Remove(this); }

        void Start() { if (m_CurrentSelected == null && m_FirstSelected != null) SetSelectedGameObject(m_FirstSelected); }

        // Each frame the input module on this object (the first active one) turns input into events.
        void Update()
        {
            if (current != this) return;
            BaseInputModule module = null;
            foreach (var m in GetComponents<BaseInputModule>())
                if (m.isActiveAndEnabled) { module = m; break; }
            if (module != null) module.Process();
        }
    }

    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }

        public abstract void Process();

        /// <summary>
        /// These return a new object on each call, where Unity resets and reuses one cached object
        /// per module, so references held from an earlier call are not overwritten here.
        /// </summary>
        protected BaseEventData GetBaseEventData() { return new BaseEventData(eventSystem); }
        protected AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
        {
            var d = new AxisEventData(eventSystem) { moveVector = new Vector2(x, y) };
            if (new Vector2(x, y).sqrMagnitude >= moveDeadZone * moveDeadZone)
                d.moveDir = Mathf.Abs(x) > Mathf.Abs(y) ? (x > 0 ? MoveDirection.Right : MoveDirection.Left) : (y > 0 ? MoveDirection.Up : MoveDirection.Down);
            return d;
        }
    }
}
