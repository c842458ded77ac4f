// Stand-in for UnityEngine.Canvas and CanvasGroup: they keep the settings the game reads back; nothing is drawn.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] RenderMode m_RenderMode;
        [SerializeField] Camera m_Camera;
        [SerializeField] int m_SortingOrder;

        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }
        public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

        // A screen-space root canvas covers the screen.
        internal override void OnEngineEnable()
        {
            // Set only on enable in this stub, so a later change of screen size is not followed,
            // unlike Unity, which keeps a root canvas sized to the screen.
            if (m_RenderMode != RenderMode.WorldSpace && transform is RectTransform rt && (transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null))
                rt.sizeDelta = new Vector2(Screen.width, Screen.height);
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
    }
}
