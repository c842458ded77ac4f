/*
 * Renders a fake-shadow post effect for a camera. Before each frame, a hidden child camera copied
 * from the source camera renders the scene three times into separate render textures, one per
 * layer mask. OnRenderImage then hands all three textures to a shader material that is blitted
 * over the frame. Start finds the source camera and creates the shadow camera, and
 * CreateMaterialsIfNeeded runs again in every OnPreRender, so a material or texture that is
 * missing gets rebuilt. All three passes share one camera, so each pass must set its own target
 * texture and culling mask before it renders.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class FakeShadowEffect : MonoBehaviour
{
	public LayerMask shadowMask;

	public LayerMask sourceMask;

	public LayerMask obstacleMask;

	public Camera sourceCamera;

	[HideInInspector]
	public Camera shadowCamera;

	[HideInInspector]
	public Material shadowShaderMaterial;

	private Shader shadowShader;

	[HideInInspector]
	public RenderTexture shadowTexture;

	[HideInInspector]
	public RenderTexture sourceTexture;

	[HideInInspector]
	public RenderTexture obstacleTexture;

	private void Start()
	{
		if (sourceCamera == null)
		{
			sourceCamera = GetComponent<Camera>();
			if (sourceCamera == null)
			{
				sourceCamera = Camera.main;
			}
		}
		CreateMaterialsIfNeeded();
		if (shadowCamera == null)
		{
			GameObject gameObject = new GameObject("Shadow Camera");
			gameObject.transform.parent = sourceCamera.transform;
			shadowCamera = gameObject.AddComponent<Camera>();
		}
		// The source camera's culling mask always overwrites sourceMask here, so any value set in
		// the inspector is replaced.
		sourceMask.value = sourceCamera.cullingMask;
		UpdateOutlineCameraFromSource();
	}

	private void UpdateOutlineCameraFromSource()
	{
		// CopyFrom resets every camera setting, including the culling mask and target texture, so
		// this runs each frame before the passes. It then forces a transparent black clear, a full
		// viewport and non-HDR forward rendering.
		shadowCamera.CopyFrom(sourceCamera);
		shadowCamera.renderingPath = RenderingPath.Forward;
		shadowCamera.backgroundColor = new Color(0f, 0f, 0f, 0f);
		shadowCamera.clearFlags = CameraClearFlags.SolidColor;
		shadowCamera.rect = new Rect(0f, 0f, 1f, 1f);
		shadowCamera.targetTexture = sourceTexture;
		shadowCamera.enabled = true;
		shadowCamera.allowHDR = false;
	}

	public void OnPreRender()
	{
		CreateMaterialsIfNeeded();
		UpdateOutlineCameraFromSource();
		RenderSourceTex();
		RenderShadowTex();
		RenderObstacleTex();
	}

	private void OnDestroy()
	{
		if (sourceTexture != null)
		{
			sourceTexture.Release();
		}
		if (shadowTexture != null)
		{
			shadowTexture.Release();
		}
		if (obstacleTexture != null)
		{
			obstacleTexture.Release();
		}
		DestroyMaterials();
	}

	private void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		shadowShaderMaterial.SetTexture("_MainTex", sourceTexture);
		shadowShaderMaterial.SetTexture("_ShadowTex", shadowTexture);
		shadowShaderMaterial.SetTexture("_ObstacleTex", obstacleTexture);
		Graphics.Blit(source, destination, shadowShaderMaterial, 0);
	}

	private void RenderSourceTex()
	{
		shadowCamera.targetTexture = sourceTexture;
		shadowCamera.cullingMask = sourceMask.value;
		shadowCamera.Render();
	}

	private void RenderShadowTex()
	{
		shadowCamera.targetTexture = shadowTexture;
		shadowCamera.cullingMask = shadowMask.value;
		shadowCamera.Render();
	}

	private void RenderObstacleTex()
	{
		shadowCamera.targetTexture = obstacleTexture;
		shadowCamera.cullingMask = obstacleMask.value;
		shadowCamera.Render();
	}

	private void CreateMaterialsIfNeeded()
	{
		if (shadowShader == null)
		{
			shadowShader = Resources.Load<Shader>("FakeShadowShader");
		}
		if (shadowShaderMaterial == null)
		{
			shadowShaderMaterial = new Material(shadowShader);
			shadowShaderMaterial.hideFlags = HideFlags.HideAndDontSave;
		}
		if (sourceTexture == null)
		{
			sourceTexture = CreateRenderTexture();
		}
		if (shadowTexture == null)
		{
			shadowTexture = CreateRenderTexture();
		}
		if (obstacleTexture == null)
		{
			obstacleTexture = CreateRenderTexture();
		}
	}

	/// <summary>
	/// Textures take the source camera's pixel size at the moment they are created and have no
	/// depth buffer. Point filtering keeps per-pixel masks sharp, and a texture is only rebuilt
	/// when it is null, never when the screen size changes.
	/// </summary>
	private RenderTexture CreateRenderTexture()
	{
		int pixelWidth = sourceCamera.pixelWidth;
		int pixelHeight = sourceCamera.pixelHeight;
		RenderTexture renderTexture = new RenderTexture(pixelWidth, pixelHeight, 0);
		renderTexture.useMipMap = false;
		renderTexture.autoGenerateMips = false;
		renderTexture.filterMode = FilterMode.Point;
		return renderTexture;
	}

	private void DestroyMaterials()
	{
		Object.DestroyImmediate(shadowShaderMaterial);
		shadowShader = null;
		shadowShaderMaterial = null;
	}
}
