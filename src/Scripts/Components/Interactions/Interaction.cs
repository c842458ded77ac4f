/*
 * Holds an interactable object's Inspector-set renderer and highlight mode, and switches its
 * optional tip object through Highlight.
 */
using UnityEngine;

namespace LordeTo
{
    /// <summary>
    /// 可交互物: 被选中时描边并显示交互提示, 可被临时禁用
    /// </summary>
    public class Interaction : MonoBehaviour
    {
        [SerializeField] private Renderer m_renderer;
        [SerializeField] private HighlightMode m_highlightMode = HighlightMode.FilledOnly;
        [SerializeField] private GameObject m_tip;

        public bool Disabled { get; set; }

        public Renderer Renderer
        {
            get { return m_renderer; }
        }

        public HighlightMode HighlightMode
        {
            get { return m_highlightMode; }
        }

        public void Highlight(bool focus)
        {
            if (m_tip)
            {
                // The tip shows only while the object is focused, this component is enabled and
                // Disabled is false. Changing Disabled by itself leaves the tip as it is until the
                // next Highlight call.
                m_tip.SetActive(focus && enabled && !Disabled);
            }
        }
    }
}
