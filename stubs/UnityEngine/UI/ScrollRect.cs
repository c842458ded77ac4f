// Stand-in for UnityEngine.UI.ScrollRect: its scrollbars' values move the content inside the viewport
// (0 = bottom/left, 1 = top/right), with no inertia or dragging.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [SerializeField] RectTransform m_Content;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] Scrollbar m_HorizontalScrollbar;
        [SerializeField] Scrollbar m_VerticalScrollbar;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public Scrollbar horizontalScrollbar { get { return m_HorizontalScrollbar; } set { Listen(m_HorizontalScrollbar, value, OnHorizontal); m_HorizontalScrollbar = value; } }
        public Scrollbar verticalScrollbar { get { return m_VerticalScrollbar; } set { Listen(m_VerticalScrollbar, value, OnVertical); m_VerticalScrollbar = value; } }

        RectTransform View { get { return m_Viewport != null ? m_Viewport : transform as RectTransform; } }

        void Listen(Scrollbar old, Scrollbar now, Events.UnityAction<float> call)
        {
            if (old != null) old.onValueChanged.RemoveListener(call);
            if (now != null && isActiveAndEnabled) now.onValueChanged.AddListener(call);
        }
        void OnHorizontal(float v) { SetNormalizedPosition(v, 0); }
        void OnVertical(float v) { SetNormalizedPosition(v, 1); }

        internal override void OnEngineEnable()
        {
            // Remove first: a clone's scrollbars already carry the listener copied from the original.
            OnEngineDisable();
            m_HorizontalScrollbar?.onValueChanged.AddListener(OnHorizontal);
            m_VerticalScrollbar?.onValueChanged.AddListener(OnVertical);
        }
        internal override void OnEngineDisable()
        {
            m_HorizontalScrollbar?.onValueChanged.RemoveListener(OnHorizontal);
            m_VerticalScrollbar?.onValueChanged.RemoveListener(OnVertical);
        }

        // Places the content so that the given fraction of its hidden part lies below (or left of) the viewport.
        void SetNormalizedPosition(float value, int axis)
        {
            var view = View;
            if (m_Content == null || view == null) return;
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            Vector2 cMin = view.InverseTransformPoint(corners[0]), cMax = view.InverseTransformPoint(corners[2]);
            var vr = view.rect;
            float hidden = (cMax[axis] - cMin[axis]) - vr.size[axis];
            if (hidden <= 0f) return;
            float shift = vr.min[axis] - value * hidden - cMin[axis];
            var d = Vector3.zero;
            d[axis] = shift;
            // Only the content moves here. Unity's ScrollRect also sets its scrollbars' size and
            // value from the content and viewport every frame, but this stub never writes back to
            // the scrollbars.
            m_Content.position += view.TransformVector(d);
        }
    }
}
