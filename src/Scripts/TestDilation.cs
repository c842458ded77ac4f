/*
 * Test camera script. When the camera's pixel size first appears or changes, it captures the
 * rendered frame into screen and runs Dilation.Morph on it with image as the second input. OnGUI
 * draws the result beside a counter.
 */
using System.Diagnostics;
using UnityEngine;
using Debug=UnityEngine.Debug;
using Mivador;

[DisallowMultipleComponent]
[RequireComponent(typeof(Camera))]
public class TestDilation : MonoBehaviour
{
	[SerializeField]
	Shader shader;
	[SerializeField]
	Texture2D image;

	public Texture2D screen;
	Camera camera;

	int renderCount;

	Dilation<Color32> dilation;

	static bool IsEmptyPixel(Color32 c)
	{
		// Pixels below 0.1 grayscale count as empty.
		return ((Color)c).grayscale < 0.1f;
	}

	static int CompareColor(Color32 c0, Color32 c1)
	{
		// Orders by alpha only; the result is positive when c0 is more opaque.
		return c0.a - c1.a;
	}

	static Color32 GetGrayscale(Color32 c)
	{
		var b = (byte)(((Color)c).grayscale * 255);
		return new Color32(b, b, b, 1);
	}

	static Color32 GetRed(Color32 c)
	{
		return Color.red;
	}

	void Awake()
	{
		screen = null;
		camera = GetComponent<Camera>();
		dilation = new Dilation<Color32>(IsEmptyPixel, CompareColor, GetRed);
	}

	void OnPostRender()
	{
		var cameraWidth = camera.pixelWidth;
		var cameraHeight = camera.pixelHeight;
		// The capture runs only on the first frame or after a resize, so renderCount counts
		// captures, not frames.
		if (screen == null || screen.width != cameraWidth || screen.height != cameraHeight)
		{
			screen = new Texture2D(cameraWidth, cameraHeight, TextureFormat.RGBA32, false);
			// In OnPostRender, ReadPixels copies from this camera's freshly rendered target.
			screen.ReadPixels(new Rect(0, 0, cameraWidth, cameraHeight), 0, 0);
			screen.Apply();

			var screenData = screen.GetPixels32();
			var imageData = image.GetPixels32();
			var colorData = dilation.Morph(screenData, cameraWidth, cameraHeight, imageData, image.width, image.height);
			screen.SetPixels32(colorData);
			screen.Apply();
			renderCount++;
		}
	}

	private void OnGUI()
	{
		if (screen)
		{
			// Fills the full screen height and keeps the capture's aspect ratio.
			var ratio = (float)screen.width/ screen.height;
			var screenHeight = Screen.height;
			GUI.DrawTexture(new Rect(0, 0, ratio*screenHeight, screenHeight), screen);
		}
		GUI.Label(new Rect(0, 0, 100, 30), string.Format("Render: {0}", renderCount));
		GUI.color = Color.black;
		GUI.Label(new Rect(1, 1, 100, 30), string.Format("Render: {0}", renderCount));
	}
}
