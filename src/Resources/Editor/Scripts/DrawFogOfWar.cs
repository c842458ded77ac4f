/*
 * Post-processes the camera image with a fog-of-war material that combines two render textures
 * filled by other cameras found by tag. Start looks up those cameras and the fog parent, then
 * creates the material and takes each camera's target texture if no texture is assigned. Each
 * OnRenderImage measures how far the main camera's view is from the fog parent's corner and turns
 * that into a UV offset. It adds the inspector tweak UV_Offset and blits through the material.
 * OnRenderImage reads fowParent and topFOWCam, so it relies on Start having found them.
 */
using UnityEngine;

[DisallowMultipleComponent]
[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class DrawFogOfWar : MonoBehaviour {
	
	private Shader fogOfWarShader;					//为大面积的迷雾设计的shader
	public Material fogOfWarShaderMaterial;			//上述shader加载之后创建的材质（用以传递参数）

	//渲染纹理为两个（前后渲染结果传递需要用到）
	public RenderTexture topFogRenderTexture;		//迷雾层（不透明）
	public RenderTexture secondFogRenderTexture;	//迷雾禁区层

	private Camera topFOWCam;				//迷雾层摄像机
	private Camera secondFOWCam;            //迷雾禁区摄像机

	private GameObject fowParent;			//迷雾层所有areal的父物体
	private GameObject player;				//玩家

	//uv偏移值（根据迷雾层采样物体位置与摄像机观察视角中心位置的差得到的offset Vector）
	public Vector2 UV_Offset = new Vector2(0,0);

	void Start()
	{
		//获取
		topFOWCam = GameObject.FindGameObjectWithTag("TopFogOfWarCam").GetComponent<Camera>();
		secondFOWCam = GameObject.FindGameObjectWithTag("SecondFogOfWarCam").GetComponent<Camera>();
		fowParent = GameObject.FindGameObjectWithTag("FogOfWarParent");
	
		CreateMaterialsIfNeeded();//待使用的shader和创建出来的shader材质
	}

	void Update () {}

	void OnRenderImage( RenderTexture source, RenderTexture destination )
	{
		//迷雾层FogOfWarShader Camera 需要保证迷雾层内容不能超出该Camera图像范围
		//根据UV偏移来改变大迷雾区域采样位置
		int times = 2;//摄像机视角放大倍数，根据这个倍数调节迷雾层shader采样uv偏移量

		// Pixel width over height. For example, 1920 by 1080 gives about 1.78.
		float aspect = (float)Camera.main.pixelWidth / Camera.main.pixelHeight;//长宽比

		//不变的摄像机视角包含x方向像素数
		float originWidth = Camera.main.orthographicSize * aspect * times;
		// orthographicSize is half the view height, so with times = 2 this is the full height of
		// the main camera's view in world units.
		float originHeight = Camera.main.orthographicSize * times;

		//原摄像机视角左上角所对应的坐标
		Vector2 originWorldPos = new Vector2(Camera.main.transform.position.x - originWidth * 0.5f,
												Camera.main.transform.position.y + originHeight * 0.5f);
		//迷雾区域父物体左上角所对应的世界坐标
		Vector2 fowParentWorldLeftTopPos = new Vector2(fowParent.transform.position.x - topFOWCam.orthographicSize * times * 0.5f,
												fowParent.transform.position.y - topFOWCam.orthographicSize * times * 0.5f);
		//以像素为单位，得到offset Vec
		Vector2 originToParent = new Vector2(fowParentWorldLeftTopPos.x - originWorldPos.x, originWorldPos.y - fowParentWorldLeftTopPos.y);

		// Divides the world offset by the top fog camera's scaled size to express it as a fraction
		// of that view. With orthographicSize 5 and times 2, an offset of 2.5 becomes 0.25.
		Vector2 UVOffset = (1/(topFOWCam.orthographicSize * times)) * originToParent;

		//加上我们的微调偏移量
		UVOffset = UVOffset + UV_Offset;

		//设置UV的偏移
		Debug.Log("uv offset is: " + UVOffset);
		// The shader reads this offset through the _UVOffset property.
		fogOfWarShaderMaterial.SetVector("_UVOffset", UVOffset);

		//将准备好的迷雾层纹理传入shader
		fogOfWarShaderMaterial.SetTexture("_topFogRenderTexture",topFogRenderTexture);
		fogOfWarShaderMaterial.SetTexture("_secondFogRenderTexture",secondFogRenderTexture);

		Graphics.Blit(source, destination, fogOfWarShaderMaterial, 0);
	}

	//创建Shader和Material
	private void CreateMaterialsIfNeeded()
	{
		if (fogOfWarShader == null)
		{
			// Loads the shader by name from a Resources folder. Resources.Load returns null if no
			// shader has that name.
			fogOfWarShader = Resources.Load<Shader>("FogOfWarShader");
		}

		if (fogOfWarShaderMaterial == null)
		{
			fogOfWarShaderMaterial = new Material(fogOfWarShader);
			// With this flag Unity neither saves nor unloads the material, so it stays alive until
			// DestroyImmediate is called on it, as in DestroyMaterials.
			fogOfWarShaderMaterial.hideFlags = HideFlags.HideAndDontSave;	
		}

		if (topFogRenderTexture == null)
		{
			// Falls back to whatever texture the fog camera already renders into.
			topFogRenderTexture = topFOWCam.targetTexture;
		}

		if(secondFogRenderTexture == null)
		{
			secondFogRenderTexture = secondFOWCam.targetTexture;
		}
	}

	private void DestroyMaterials()
	{
		DestroyImmediate(fogOfWarShaderMaterial);
		fogOfWarShader = null;
		fogOfWarShaderMaterial = null;
	}

}
