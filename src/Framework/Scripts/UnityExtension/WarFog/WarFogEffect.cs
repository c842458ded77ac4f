/*
 * Draws fog-of-war marks with a hidden helper camera into a texture a quarter of the main camera's
 * size. It then composites that texture over this camera's image. Areas register DrawMeshTask
 * lists through AddMesh. Before each render, Init creates any missing materials and the texture,
 * and copies the main camera's settings. The command buffer is refilled with meshes of the current
 * area if it is Special, or else of every active area. The helper renders and the result is
 * optionally blurred. OnRenderImage then blits the frame through the fog shader with that texture
 * bound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(Camera))]
public class WarFogEffect : MonoBehaviour {
	[Range(0, 2)] public float scale = 0.9f;
	[Range(0, 1)] public float visitedStrength = 0.2f;
	[Range(0, 1)] public float unvisitedStrength = 1.0f;
	[Range(1, 10)] public int blurIterations = 3;
	[Range(0, 1)] public float blurSpread = 0.6f;

	public static WarFogEffect active;

	Camera m_Camera;

	public bool blur;

	public bool DebugMark = false;


	Dictionary<LordeTo.Area, List<DrawMeshTask>> areaMap;
	Material sfxMat;
	Material blurMat;
	Material markMat;
	RenderTexture markTex;
	CommandBuffer cmdBuffer;

	void Awake() {
		active = this;
		areaMap = new Dictionary<LordeTo.Area, List<DrawMeshTask>>();
		// m_Camera is private and not serialized, so Awake creates the helper. It stays disabled
		// and renders only through the explicit Render call.
		if (m_Camera == null) {
			var renderCamera = new GameObject("WarFog Camera");
			renderCamera.transform.parent = transform;
			m_Camera = renderCamera.AddComponent<Camera>();
			m_Camera.enabled = false;
		}
		cmdBuffer = new CommandBuffer();
		// The buffer is attached once and cleared and refilled each frame.
		m_Camera.AddCommandBuffer(CameraEvent.BeforeImageEffectsOpaque, cmdBuffer);
	}

	[Obsolete]
	public void AddArea(LordeTo.Area area) {
	}

	public void AddMesh(LordeTo.Area area, DrawMeshTask task) {
		if (!areaMap.TryGetValue(area, out var list)) {
			list = new List<DrawMeshTask>();
			areaMap[area] = list;
		}
		list.Add(task);
	}

	void OnPreRender() {
		Init();
		// Without a current area nothing is redrawn that frame.
		if (LordeTo.Area.Current == null) return;
		m_Camera.targetTexture = markTex;
		cmdBuffer.Clear();
		// Clears only color, to transparent black, since the target has no depth buffer.
		cmdBuffer.ClearRenderTarget(false, true, default);
		if (LordeTo.Area.Current.Special) {
			if (areaMap.TryGetValue(LordeTo.Area.Current, out var tasks)) {
				Draw(LordeTo.Area.Current, tasks);
			}
		}else {
			foreach (var kv in areaMap) {
				if (kv.Key.gameObject.activeInHierarchy) {
					Draw(kv.Key, kv.Value);
				}
			}
		}
		m_Camera.Render();
		if (blur) WarFog.GraphicsUtils.Blur(m_Camera.targetTexture, blurMat, blurIterations, blurSpread);
	}

	void Draw(LordeTo.Area area, List<DrawMeshTask> tasks) {
		foreach (var task in tasks) {
			foreach (var mesh in task.CombinedMeshes) {
				// Submesh 0; pass -1 draws every pass of the material.
				cmdBuffer.DrawMesh(mesh, task.Transform, area.WarFogMaterial, 0, -1, task.Block);// cmd 绑定material
			}
		}
	}

	void OnRenderImage(RenderTexture src, RenderTexture dst) {
		sfxMat.SetTexture("_MarkTexture", m_Camera.targetTexture);
		Graphics.Blit(src, dst, sfxMat);
	}

	void OnGUI() {
		if (DebugMark)
		{
			GUI.DrawTexture(new Rect( 0, 0, UnityEngine.Screen.width, UnityEngine.Screen.height ), markTex);
		}
	}

	void Init() {
		if (!sfxMat) {
			sfxMat = new Material(Shader.Find("Hidden/FoWEffect"));
		}

		if (!blurMat) {
			blurMat = new Material(Shader.Find("Hidden/BlurEffectConeTap"));
		}

		if (!markMat) {
			markMat = new Material(Shader.Find("Unlit/FoWMark"));
		}

		if (!markTex) {
			// Example: a 1920x1080 main camera gives a 480x270 texture. It is made once and not
			// resized later.
			var width = Camera.main.pixelWidth / 4;
			var height = Camera.main.pixelHeight / 4;
			markTex = new RenderTexture(width, height, 0);
			markTex.filterMode = FilterMode.Bilinear;
		}
		if (!markTex.IsCreated()) {
			markTex.Create();
		}
		UpdateCameraFromSource();
	}

	void UpdateCameraFromSource() {
		m_Camera.CopyFrom(Camera.main);
		m_Camera.renderingPath = RenderingPath.VertexLit;
		m_Camera.backgroundColor = new Color(0,0,0,0);
		m_Camera.clearFlags = CameraClearFlags.SolidColor;
		m_Camera.rect = new Rect(0,0,1,1);
		// With an empty culling mask the helper draws no scene objects, only what the command
		// buffer holds.
		m_Camera.cullingMask = 0;
		m_Camera.targetTexture = markTex;
		m_Camera.enabled = false;
		m_Camera.allowHDR = false;
	}
}
