// Stand-in for UnityEngine.UI's layout components: they keep their settings for the game to read; no layout pass runs.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [System.Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment;

        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
        public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; } }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] float m_Spacing;
        [SerializeField] bool m_ChildForceExpandWidth = true;
        [SerializeField] bool m_ChildForceExpandHeight = true;
        [SerializeField] bool m_ChildControlWidth = true;
        [SerializeField] bool m_ChildControlHeight = true;

        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
        public bool childForceExpandWidth { get { return m_ChildForceExpandWidth; } set { m_ChildForceExpandWidth = value; } }
        public bool childForceExpandHeight { get { return m_ChildForceExpandHeight; } set { m_ChildForceExpandHeight = value; } }
        public bool childControlWidth { get { return m_ChildControlWidth; } set { m_ChildControlWidth = value; } }
        public bool childControlHeight { get { return m_ChildControlHeight; } set { m_ChildControlHeight = value; } }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        [SerializeField] Axis m_StartAxis;
        [SerializeField] Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] Vector2 m_Spacing;
        [SerializeField] int m_ConstraintCount = 2;

        public Axis startAxis { get { return m_StartAxis; } set { m_StartAxis = value; } }
        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
        public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; } }
        public int constraintCount { get { return m_ConstraintCount; } set { m_ConstraintCount = Mathf.Max(1, value); } }
    }

    /// <summary>
    /// The fit modes are only stored here, while Unity's fitter resizes the rect to its content's
    /// minimum or preferred size.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained = 0, MinSize = 1, PreferredSize = 2 }

        [SerializeField] FitMode m_HorizontalFit;
        [SerializeField] FitMode m_VerticalFit;

        public FitMode horizontalFit { get { return m_HorizontalFit; } set { m_HorizontalFit = value; } }
        public FitMode verticalFit { get { return m_VerticalFit; } set { m_VerticalFit = value; } }
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Empty in this stub, while Unity queues the layout under the rect's layout root for
        /// rebuilding before the canvas is drawn.
        /// </summary>
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
