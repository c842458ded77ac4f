/*
 * Configures an obstacle camera and, 1.1 seconds after start, renders the obstacle layers once
 * into a half-resolution texture. That texture is published to all shaders as the global
 * _ObstacleTex. Start creates the texture, sets the camera to clear to transparent black and
 * target it, then starts the delayed render. SetupLightSprite copies the camera's world view
 * rectangle into LightMesh's static fields for UV calculation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ShadowLightEffect : MonoBehaviour
{

	[Range(0.0f, 1.0f)]
	public float alphaBlend = 0.5f;		//全屏后处理shader的alpha通道采样比重，采样深蓝色（数值大）则会显示障碍；

	[SerializeField]
	public Camera obstacleCamera;		//变色障碍的渲染摄像机

	public LayerMask obstacleMask;		//变色障碍的遮罩

	[HideInInspector]
	public Material shadowShaderMaterial;//在加载了变色障碍最终效果shader后自动创建出来的shader材质，用以传递参数
	[HideInInspector]
	public RenderTexture obstacleTexture;//存储最终变色障碍的渲染纹理

	private Shader shadowShader;		//变色障碍最终效果shader
	// Use this for initialization
	void Start()
	{
		CreateMaterialsIfNeeded();
		UpdateReflectionCameraFromSource();
		StartCoroutine("RenderObstacleTex");
	}

	public void SetupLightSprite()
	{
		//为粒子的shader提供摄像机世界矩形视图大小；
		LightMesh.obstacleCameraOrigin = obstacleCamera.transform.position;
		// orthographicSize is half the view height. Size 5 with a 16:9 aspect gives a height of 10
		// and a width of about 17.78.
		LightMesh.obstacleCameraSize.y = (2 * obstacleCamera.orthographicSize);
		LightMesh.obstacleCameraSize.x = LightMesh.obstacleCameraSize.y * obstacleCamera.aspect;
	}

	void OnDestroy()
	{
		// Frees the texture's GPU memory before the component goes away.
		if (obstacleTexture != null)
		{
			obstacleTexture.Release();
		}
		DestroyMaterials();
	}

	//创建障碍遮罩纹理
	private void CreateMaterialsIfNeeded()
	{
		if (obstacleTexture == null)
		{
			obstacleTexture = CreateRenderTexture();
		}
	}

	private RenderTexture CreateRenderTexture()
	{
		int width = obstacleCamera.pixelWidth;
		int height = obstacleCamera.pixelHeight;

		// Half the camera's pixel size, floored, with no depth buffer. For example, 1920 by 1080
		// gives 960 by 540.
		RenderTexture rt = new RenderTexture(Mathf.FloorToInt(width * 0.5f), Mathf.FloorToInt(height * 0.5f), 0);
		rt.useMipMap = rt.autoGenerateMips = false;
		// Point filtering samples exact texels, so obstacle edges are not blended.
		rt.filterMode = FilterMode.Point;

		return rt;
	}

	private void DestroyMaterials()
	{
		DestroyImmediate(shadowShaderMaterial);
		shadowShader = null;
		shadowShaderMaterial = null;
	}

	private IEnumerator RenderObstacleTex()
	{
		// The 1.1-second wait is longer than the one-second wait before CreateObstacle sweeps for
		// obstacles, when both start together.
		yield return new WaitForSeconds(1.1f);

		obstacleCamera.targetTexture = obstacleTexture;

		// Restricts the render to the obstacle layers just before drawing.
		obstacleCamera.cullingMask = obstacleMask.value;

		// Renders immediately, so the texture is filled before it is published globally.
		obstacleCamera.Render();


		Shader.SetGlobalTexture("_ObstacleTex", obstacleTexture);

		yield return null;
	}

	//设置变色障碍摄像机属性
	private void UpdateReflectionCameraFromSource()
	{
		obstacleCamera.renderingPath = RenderingPath.Forward;
		// A transparent black clear leaves alpha 0 wherever no obstacle is drawn.
		obstacleCamera.backgroundColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
		obstacleCamera.clearFlags = CameraClearFlags.SolidColor;
		obstacleCamera.rect = new Rect(0f, 0f, 1f, 1f);
		obstacleCamera.targetTexture = obstacleTexture;
		obstacleCamera.enabled = true;
		obstacleCamera.allowHDR = false;
	}
}
