// Stand-in for UnityEngine.UI's graphics (Graphic, Text, Image, RawImage, masks and effects): they keep
// what the game sets and reads back (text, colour, sprite, fill); nothing is laid out or drawn.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] protected Material m_Material;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual Material material { get { return m_Material; } set { m_Material = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

        public virtual void SetNativeSize() { }
        // Fades act on the drawn vertices only (the colour stays), and nothing is drawn here.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        [SerializeField] Font m_Font;
        [SerializeField] int m_FontSize = 14;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow;
        [SerializeField] int m_MinSize = 10;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
        public Font font { get { return m_Font; } set { m_Font = value; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
        public HorizontalWrapMode horizontalOverflow { get { return m_HorizontalOverflow; } set { m_HorizontalOverflow = value; } }
        public int resizeTextMinSize { get { return m_MinSize; } set { m_MinSize = value; } }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] bool m_PreserveAspect;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public bool preserveAspect { get { return m_PreserveAspect; } set { m_PreserveAspect = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

        /// <summary>
        /// Sets sizeDelta to the sprite's rect size directly, whereas Unity also divides by the
        /// pixels-per-unit ratio and sets anchorMax to anchorMin first; with a ratio of 1, a 64 by
        /// 32 sprite gives 64 by 32 in both.
        /// </summary>
        public override void SetNativeSize()
        {
            if (m_Sprite != null && rectTransform != null) rectTransform.sizeDelta = m_Sprite.rect.size;
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;

        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour { }

    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public abstract class BaseMeshEffect : UIBehaviour { }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

        public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; } }
    }

    public class Outline : Shadow { }
}
