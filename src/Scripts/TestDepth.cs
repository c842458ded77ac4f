/*
 * Camera image effect that blits every rendered frame through a material built from the
 * Hidden/OutlineBufferEffect shader, also in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TestDepth : MonoBehaviour
{
	Camera srcCamera;
	Material material;

	void Awake()
	{
		srcCamera = GetComponent<Camera>();
		srcCamera.depthTextureMode = DepthTextureMode.None;
		CreateMaterial();
	}

	private void OnRenderImage(RenderTexture src, RenderTexture dst)
	{
		if (!material)
		{
			CreateMaterial();
		}
		Graphics.Blit(src, dst, material);
	}

	void CreateMaterial()
	{
		material = new Material(Shader.Find("Hidden/OutlineBufferEffect"));
	}
}
