// Stand-in for TextMesh Pro's text components: they keep their text; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }
    }

    public class TextMeshPro : TMP_Text { }
}
