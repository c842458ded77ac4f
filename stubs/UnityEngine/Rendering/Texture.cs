// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture and Sprite: sizes and settings are kept;
// a Texture2D keeps its pixels in memory (SetPixel, Get/SetPixels32, GetPixelBilinear) since the game computes with them.
namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, R8 = 16 }

    public class Texture : Object
    {
        protected Texture() { }
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] m_Pixels;
        static Texture2D s_White;

        Texture2D() : this(1, 1) { }
        public Texture2D(int width, int height) { base.width = width; base.height = height; }
        /// <summary>
        /// Format and mip chain are ignored here, and pixels are always kept as Color, whereas
        /// Unity stores them in the given format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        public override int width { get { return base.width; } set { } }
        public override int height { get { return base.height; } set { } }
        public static Texture2D whiteTexture { get { return s_White ?? (s_White = Filled("UnityWhite", Color.white)); } }
        static Texture2D Filled(string name, Color c) { var t = new Texture2D(4, 4) { name = name }; for (int i = 0; i < 16; i++) t.Pixels[i] = c; return t; }

        Color[] Pixels { get { return m_Pixels ?? (m_Pixels = new Color[width * height]); } }

        Color GetPixel(int x, int y)
        {
            if (width == 0 || height == 0) return default;
            x = Wrap(x, width); y = Wrap(y, height);
            return Pixels[y * width + x];
        }
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            Pixels[y * width + x] = color;
        }
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            var bottom = Color.LerpUnclamped(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            var top = Color.LerpUnclamped(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.LerpUnclamped(bottom, top, fy);
        }
        /// <summary>
        /// Only Clamp is treated specially here, so Mirror and MirrorOnce wrap as Repeat, unlike
        /// Unity, which mirrors the coordinates.
        /// </summary>
        int Wrap(int i, int size)
        {
            if (wrapMode == TextureWrapMode.Clamp) return Mathf.Clamp(i, 0, size - 1);
            i %= size;
            return i < 0 ? i + size : i;
        }
        public Color32[] GetPixels32()
        {
            var p = Pixels; var r = new Color32[p.Length];
            for (int i = 0; i < p.Length; i++) r[i] = p[i];
            return r;
        }
        public void SetPixels32(Color32[] colors)
        {
            var p = Pixels;
            for (int i = 0; i < p.Length && i < colors.Length; i++) p[i] = colors[i];
        }
        /// <summary>
        /// Empty here because pixels are read straight from memory; Unity copies the changed pixels
        /// to the GPU.
        /// </summary>
        public void Apply() { }
        /// <summary>
        /// Empty here, so the pixels stay as they were, unlike Unity, which copies them from the
        /// active render target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
    }

    public struct RenderTextureDescriptor
    {
        public int width, height, depthBufferBits;
        public RenderTextureFormat colorFormat;
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat = RenderTextureFormat.Default, int depthBufferBits = 0)
        { this.width = width; this.height = height; this.colorFormat = colorFormat; this.depthBufferBits = depthBufferBits; }
    }

    public class RenderTexture : Texture
    {
        bool m_Created;
        int m_Depth;
        RenderTextureFormat m_Format;

        RenderTexture() { }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; m_Depth = depth; m_Format = format; }
        public RenderTexture(RenderTextureDescriptor desc) : this(desc.width, desc.height, desc.depthBufferBits, desc.colorFormat) { }

        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public RenderTextureDescriptor descriptor { get { return new RenderTextureDescriptor(width, height, m_Format, m_Depth); } }

        public bool Create() { m_Created = true; return true; }
        public bool IsCreated() { return m_Created; }
        public void Release() { m_Created = false; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) { return GetTemporary(new RenderTextureDescriptor(width, height, RenderTextureFormat.Default, depthBuffer)); }
        /// <summary>
        /// Every call makes a new texture here, where Unity hands out pooled textures that
        /// ReleaseTemporary returns to its pool.
        /// </summary>
        public static RenderTexture GetTemporary(RenderTextureDescriptor desc)
        {
            var rt = new RenderTexture(desc) { name = "TempBuffer" };
            rt.Create();
            return rt;
        }
        public static void ReleaseTemporary(RenderTexture temp) { temp?.Release(); }
    }

    public class Sprite : Object
    {
        Texture2D m_Texture;

        Sprite() { rect = new Rect(0f, 0f, 100f, 100f); pivot = new Vector2(50f, 50f); pixelsPerUnit = 100f; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { m_Texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        }

        public Texture2D texture { get { return m_Texture ?? (m_Texture = new Texture2D((int)rect.width, (int)rect.height) { name = name }); } }
        public Rect rect { get; private set; }
        /// <summary>The pivot in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get; private set; }
        float pixelsPerUnit;
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(rect.width, rect.height) / pixelsPerUnit;
                var center = new Vector3(rect.width * 0.5f - pivot.x, rect.height * 0.5f - pivot.y) / pixelsPerUnit;
                return new Bounds(center, size);
            }
        }
        /// <summary>
        /// Always a four-corner quad of the bounds here, whereas Unity's tight sprite meshes can
        /// follow the sprite's outline with more vertices.
        /// </summary>
        public Vector2[] vertices
        {
            get { var b = bounds; Vector2 min = b.min, max = b.max; return new[] { new Vector2(min.x, max.y), new Vector2(max.x, max.y), new Vector2(min.x, min.y), new Vector2(max.x, min.y) }; }
        }
        public ushort[] triangles { get { return new ushort[] { 0, 1, 3, 3, 2, 0 }; } }
        public Vector2[] uv
        {
            get
            {
                float w = texture.width, h = texture.height;
                float x0 = w == 0 ? 0 : rect.xMin / w, x1 = w == 0 ? 1 : rect.xMax / w, y0 = h == 0 ? 0 : rect.yMin / h, y1 = h == 0 ? 1 : rect.yMax / h;
                return new[] { new Vector2(x0, y1), new Vector2(x1, y1), new Vector2(x0, y0), new Vector2(x1, y0) };
            }
        }
    }
}
