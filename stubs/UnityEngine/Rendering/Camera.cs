// Stand-in for UnityEngine.Camera: no pixels are drawn, but Camera.main, the camera's settings and its
// world/viewport/screen conversions (orthographic and perspective) are real. Enabled cameras render at the end
// of each frame in depth order (and on Render()): their scripts get OnPreCull, OnPreRender, OnRenderImage
// (a chain of blank render textures ending at the target texture) and OnPostRender.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Cameras add themselves to a shared registry while enabled, and the first enable hooks two
    /// frame-end steps once: one renders the registry sorted by depth, the other turns each
    /// camera's move since the last frame into velocity. The engine's reset hook empties the
    /// registry and lets the next enable hook again.
    /// </summary>
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }
    [System.Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public enum CameraEvent
    {
        BeforeDepthTexture, AfterDepthTexture, BeforeDepthNormalsTexture, AfterDepthNormalsTexture, BeforeGBuffer, AfterGBuffer,
        BeforeLighting, AfterLighting, BeforeFinalPass, AfterFinalPass, BeforeForwardOpaque, AfterForwardOpaque,
        BeforeImageEffectsOpaque, AfterImageEffectsOpaque, BeforeSkybox, AfterSkybox, BeforeForwardAlpha, AfterForwardAlpha,
        BeforeImageEffects, AfterImageEffects, AfterEverything, BeforeReflections, AfterReflections, BeforeHaloAndLensFlares, AfterHaloAndLensFlares
    }

    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> s_Enabled = new List<Camera>();
        static bool s_Hooked;
        static Camera() { Engine.ResetHooks += () => { s_Enabled.Clear(); s_Hooked = false; }; }
        readonly List<(CameraEvent evt, CommandBuffer buffer)> m_Buffers = new List<(CameraEvent, CommandBuffer)>();
        float? m_Aspect;
        Vector3 m_LastPosition;
        bool m_Rendering;

        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] float m_Near = 0.3f, m_Far = 1000f;
        [SerializeField] float m_Depth;
        [SerializeField] int m_CullingMask = -1;
        [SerializeField] Color m_BackgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        [SerializeField] CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] RenderTexture m_TargetTexture;

        public static Camera main
        {
            get
            {
                foreach (var c in s_Enabled) if (c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public float nearClipPlane { get { return m_Near; } set { m_Near = value; } }
        public float farClipPlane { get { return m_Far; } set { m_Far = value; } }
        public float depth { get { return m_Depth; } set { m_Depth = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
        public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
        public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }
        public Rect rect { get { return m_Rect; } set { m_Rect = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public DepthTextureMode depthTextureMode { get; set; }
        public bool allowHDR { get; set; } = true;
        public float aspect { get { return m_Aspect ?? (pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight); } set { m_Aspect = value; } }
        public int pixelWidth { get { return Mathf.RoundToInt(TargetWidth * m_Rect.width); } }
        public int pixelHeight { get { return Mathf.RoundToInt(TargetHeight * m_Rect.height); } }
        Rect PixelRect { get { return new Rect(TargetWidth * m_Rect.x, TargetHeight * m_Rect.y, pixelWidth, pixelHeight); } }
        float TargetWidth { get { return m_TargetTexture != null ? m_TargetTexture.width : Screen.width; } }
        float TargetHeight { get { return m_TargetTexture != null ? m_TargetTexture.height : Screen.height; } }
        /// <summary>World-space velocity of the camera over the last frame.</summary>
        public Vector3 velocity { get; private set; }

        public void CopyFrom(Camera other)
        {
            m_Orthographic = other.m_Orthographic; m_OrthographicSize = other.m_OrthographicSize; m_FieldOfView = other.m_FieldOfView;
            m_Near = other.m_Near; m_Far = other.m_Far; m_Depth = other.m_Depth; m_CullingMask = other.m_CullingMask;
            m_BackgroundColor = other.m_BackgroundColor; m_ClearFlags = other.m_ClearFlags; m_Rect = other.m_Rect; m_TargetTexture = other.m_TargetTexture;
            m_Aspect = other.m_Aspect; renderingPath = other.renderingPath; depthTextureMode = other.depthTextureMode; allowHDR = other.allowHDR;
            transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
        }
        public void Render()
        {
            if (m_Rendering) return;
            m_Rendering = true;
            try
            {
                Send("OnPreCull");
                Send("OnPreRender");
                var effects = new List<(MonoBehaviour script, System.Reflection.MethodInfo method)>();
                foreach (var mb in GetComponents<MonoBehaviour>())
                {
                    if (!mb.isActiveAndEnabled) continue;
                    for (var t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    {
                        var m = t.GetMethod("OnRenderImage", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly,
                            null, new[] { typeof(RenderTexture), typeof(RenderTexture) }, null);
                        if (m != null) { effects.Add((mb, m)); break; }
                    }
                }
                var src = new RenderTexture(pixelWidth, pixelHeight, 24);
                for (int i = 0; i < effects.Count; i++)
                {
                    var dst = i == effects.Count - 1 ? m_TargetTexture : new RenderTexture(pixelWidth, pixelHeight, 0);
                    try { effects[i].method.Invoke(effects[i].script, new object[] { src, dst }); }
                    catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException); }
                    src = dst;
                }
                Send("OnPostRender");
            }
            finally { m_Rendering = false; }
        }
        void Send(string message)
        {
            foreach (var mb in GetComponents<MonoBehaviour>()) if (mb.isActiveAndEnabled) Engine.Call(mb, message, null);
        }
        static void RenderAll()
        {
            var cameras = new List<Camera>(s_Enabled);
            cameras.Sort((a, b) => a.m_Depth.CompareTo(b.m_Depth));
            foreach (var c in cameras) if (c != null && c.isActiveAndEnabled) c.Render();
        }
        /// <summary>
        /// Command buffers are only stored here and never executed, whereas Unity runs each one at
        /// its camera event; removing a buffer drops the first matching pair.
        /// </summary>
        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) { m_Buffers.Add((evt, buffer)); }
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) { m_Buffers.Remove((evt, buffer)); }

        // ---- conversions: camera space has x right, y up, z forward along the view ----
        Vector3 ToCamera(Vector3 world) { return Quaternion.Inverse(transform.rotation) * (world - transform.position); }
        Vector3 FromCamera(Vector3 local) { return transform.position + transform.rotation * local; }
        Vector2 HalfExtents(float distance)
        {
            float h = m_Orthographic ? m_OrthographicSize : distance * Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var c = ToCamera(position);
            var e = HalfExtents(c.z);
            return new Vector3(e.x == 0 ? 0.5f : c.x / e.x * 0.5f + 0.5f, e.y == 0 ? 0.5f : c.y / e.y * 0.5f + 0.5f, c.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var e = HalfExtents(position.z);
            return FromCamera(new Vector3((position.x - 0.5f) * 2f * e.x, (position.y - 0.5f) * 2f * e.y, position.z));
        }
        public Vector3 ViewportToScreenPoint(Vector3 position) { var r = PixelRect; return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z); }
        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var r = PixelRect;
            return new Vector3(r.width == 0 ? 0 : (position.x - r.x) / r.width, r.height == 0 ? 0 : (position.y - r.y) / r.height, position.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

        // ---- registry of enabled cameras; velocity is measured at the end of each frame ----
        internal override void OnEngineEnable()
        {
            if (!s_Enabled.Contains(this)) s_Enabled.Add(this);
            m_LastPosition = transform.position;
            if (s_Hooked) return;
            s_Hooked = true;
            Engine.FrameEnded += RenderAll;
            Engine.FrameEnded += TrackVelocity;
        }
        internal override void OnEngineDisable() { s_Enabled.Remove(this); velocity = Vector3.zero; }
        internal override void OnEngineDestroy() { s_Enabled.Remove(this); base.OnEngineDestroy(); }

        static void TrackVelocity()
        {
            foreach (var c in s_Enabled)
            {
                var p = c.transform.position;
                c.velocity = Time.deltaTime > 0f ? (p - c.m_LastPosition) / Time.deltaTime : Vector3.zero;
                c.m_LastPosition = p;
            }
        }
    }
}
