/*
 * Water reflection post effect on a camera. Before each render it copies the source camera's
 * settings to a hidden child camera. That camera renders four layer masks (environment,
 * reflection, water and circles) into low-resolution textures. OnRenderImage hands these to a
 * shader loaded from Resources and blits the frame through it. Camera lookup and resource creation
 * are lazy, so OnPreRender repeats Start's setup if it runs first or objects were lost.
 */
using Mivador;
using UnityEngine;
[RequireComponent(typeof(Camera))]
public class ReflectionEffect : MonoBehaviour {
    /// <summary>
    /// Textures are the camera size divided by this. A 1920 by 1080 camera gives 240 by 135.
    /// </summary>
    const int RESIZE_RT_TIMES = 8;

    public LayerMask waterMask;
    public LayerMask reflectionMask;
    public LayerMask circleMask;
    public LayerMask envMask;

    [HideInInspector]
    public Material reflectionShaderMaterial;
    [HideInInspector]
    public RenderTexture waterTexture;
    [HideInInspector]
    public RenderTexture reflectionTexture;
    [HideInInspector]
    public RenderTexture envTexture;
    [HideInInspector]
    public RenderTexture circleTexture;

    [Range(0f, 1f)]
    public float alphaBlend = 0.5f;
    public float distortScale = 0.03f;
    public Vector2 distortScroll = new Vector2(0.03f, 0.03f);
    public Texture2D distortTex;

    private Shader reflectionShader;

    [SerializeField]
    public Camera reflectionCamera;
    [SerializeField]
    public Camera sourceCamera;

    /// <summary>
    /// Last instance whose Start ran.
    /// </summary>
    public static ReflectionEffect active { get; private set; }

    void Start()
    {
        active = this;
        if (sourceCamera == null)
        {
            sourceCamera = GetComponent<Camera>();
            if (sourceCamera == null)
            {
                sourceCamera = Camera.main;
            }
        }

        if (reflectionCamera == null && sourceCamera != null)
        {
            var obj = new GameObject("Reflection Camera");
            // Parented to the source camera so it follows its transform.
            obj.transform.parent = sourceCamera.transform;
            reflectionCamera = obj.AddComponent<Camera>();
        }

        if (sourceCamera == null || reflectionCamera == null) { return; }

        CreateMaterialsIfNeeded();
        UpdateReflectionCameraFromSource();
    }

    /// <summary>
    /// Runs each frame before this camera renders, so the textures are current when OnRenderImage
    /// uses them.
    /// </summary>
    public void OnPreRender()
    {
        if (sourceCamera == null)
        {
            sourceCamera = GetComponent<Camera>();
            if (sourceCamera == null)
            {
                sourceCamera = Camera.main;
            }
        }

        if (reflectionCamera == null && sourceCamera != null)
        {
            var obj = new GameObject("Reflection Camera");
            obj.transform.parent = sourceCamera.transform;
            reflectionCamera = obj.AddComponent<Camera>();
        }

        if (sourceCamera == null || reflectionCamera == null) { return; }

        CreateMaterialsIfNeeded();
        UpdateReflectionCameraFromSource();

        // All four passes share one camera. Each pass swaps the target texture and culling mask
        // before Render.
        RenderEnvTex();
        RenderReflectionTex();
        RenderWaterTex();
        RenderCircleTex();
    }

    void OnDestroy()
    {
        if (waterTexture != null) { waterTexture.Release(); }

        DestroyMaterials();
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Without cameras the frame passes through unchanged.
        if (sourceCamera == null || reflectionCamera == null)
        {
            Graphics.Blit(source, destination);
            return;
        }

        reflectionShaderMaterial.SetTexture("_CircleTex", circleTexture);
        reflectionShaderMaterial.SetTexture("_WaterTex", waterTexture);
        reflectionShaderMaterial.SetTexture("_ReflectionTex", reflectionTexture);
        reflectionShaderMaterial.SetFloat("_AlphaBlend", alphaBlend);
        reflectionShaderMaterial.SetFloat("_DistortScale", distortScale);
        reflectionShaderMaterial.SetVector("_SurfaceNoiseScroll", distortScroll);
        reflectionShaderMaterial.SetTexture("_DistortTex", distortTex);
        reflectionShaderMaterial.SetTexture("_EnvTex", envTexture);
        // Pass 0 of the shader combines the source frame with the textures set above.
        Graphics.Blit(source, destination, reflectionShaderMaterial, 0);
    }

    private void CreateMaterialsIfNeeded()
    {
        // Each resource is made only when null, so textures keep the size the camera had when they
        // were first created.
        if (reflectionShader == null)
        {
            reflectionShader = Resources.Load<Shader>("reflectionShader");
        }

        if (reflectionShaderMaterial == null)
        {
            // HideAndDontSave keeps the material out of the scene and away from automatic
            // unloading, so DestroyMaterials destroys it explicitly.
            reflectionShaderMaterial = new Material(reflectionShader)
            {
                hideFlags = HideFlags.HideAndDontSave
            };
        }

        if (waterTexture == null)
        {
            waterTexture = CreateRenderTexture();
        }

        if (envTexture == null)
        {
            envTexture = CreateRenderTexture();
        }

        if (reflectionTexture == null)
        {
            reflectionTexture = CreateRenderTexture();
        }

        if (circleTexture == null)
        {
            circleTexture = CreateRenderTexture();
        }
    }

    private RenderTexture CreateRenderTexture()
    {
        var rt_width = sourceCamera.pixelWidth / RESIZE_RT_TIMES;
        var rt_height = sourceCamera.pixelHeight / RESIZE_RT_TIMES;

        // No depth buffer. Point filtering keeps the downscaled image blocky rather than blurred.
        var rt = new RenderTexture(rt_width, rt_height, 0)
        {
            useMipMap = false,
            autoGenerateMips = false
        };
        rt.filterMode = FilterMode.Point;
        return rt;
    }

    private void DestroyMaterials()
    {
        DestroyImmediate(reflectionShaderMaterial);
        reflectionShader = null;
        reflectionShaderMaterial = null;
    }

    private void RenderReflectionTex()
    {
        reflectionCamera.targetTexture = reflectionTexture;
        reflectionCamera.cullingMask = reflectionMask.value;
        reflectionCamera.Render();
    }

    private void RenderWaterTex()
    {
        reflectionCamera.targetTexture = waterTexture;
        reflectionCamera.cullingMask = waterMask.value;
        reflectionCamera.Render();
    }

    private void RenderEnvTex()
    {
        reflectionCamera.targetTexture = envTexture;
        reflectionCamera.cullingMask = envMask.value;
        reflectionCamera.Render();
    }

    private void RenderCircleTex()
    {
        reflectionCamera.targetTexture = circleTexture;
        reflectionCamera.cullingMask = circleMask.value;
        reflectionCamera.Render();
    }

    private void UpdateReflectionCameraFromSource()
    {
        // CopyFrom overwrites every setting, including target and culling mask, so the overrides
        // below and the per-pass settings are reapplied each frame.
        reflectionCamera.CopyFrom(sourceCamera);
        reflectionCamera.renderingPath = RenderingPath.Forward;
        // Clearing to transparent black leaves zero alpha wherever a pass draws nothing.
        reflectionCamera.backgroundColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        reflectionCamera.clearFlags = CameraClearFlags.SolidColor;
        reflectionCamera.rect = new Rect(0f, 0f, 1f, 1f);
        reflectionCamera.targetTexture = waterTexture;
        // Disabled so Unity does not render it on its own. It renders only through the explicit
        // Render calls.
        reflectionCamera.enabled = false;
        reflectionCamera.allowHDR = false;
    }
}
