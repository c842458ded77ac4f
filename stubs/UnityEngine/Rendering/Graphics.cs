// Stand-in for UnityEngine.Graphics, Gizmos, RenderSettings and UnityEngine.Rendering's CommandBuffer and
// AsyncGPUReadbackRequest: drawing calls are accepted and do nothing; settings are kept. An async readback
// completes at the end of the frame with blank data the size of its source.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Ray r) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class RenderSettings
    {
        public static Rendering.AmbientMode ambientMode { get; set; }
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static float ambientIntensity { get; set; } = 1f;
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public struct RenderTargetIdentifier
    {
        readonly Texture m_Texture;
        RenderTargetIdentifier(Texture tex) { m_Texture = tex; }
        public static implicit operator RenderTargetIdentifier(Texture tex) { return new RenderTargetIdentifier(tex); }
    }

    public class CommandBuffer
    {
        public string name { get; set; } = "";
        public void Clear() { }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) { }
        public void SetRenderTarget(RenderTargetIdentifier rt) { }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex = 0, int shaderPass = -1, MaterialPropertyBlock properties = null) { }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex = 0, int shaderPass = -1) { }
        /// <summary>
        /// The callback runs at the end of the frame in which the request is recorded, even if the
        /// buffer is never executed; in Unity the readback is issued only when the buffer runs and
        /// completes a frame or more later.
        /// </summary>
        public void RequestAsyncReadback(Texture src, Action<AsyncGPUReadbackRequest> callback)
        {
            var request = new AsyncGPUReadbackRequest { done = true, width = src.width, height = src.height };
            Action complete = null;
            complete = () => { Engine.FrameEnded -= complete; callback(request); };
            Engine.FrameEnded += complete;
        }
    }

    public struct AsyncGPUReadbackRequest
    {
        public bool done { get; internal set; }
        public bool hasError { get; internal set; }
        public int width { get; internal set; }
        public int height { get; internal set; }
        // Unity gives a NativeArray; the game only indexes it.
        public T[] GetData<T>(int layer = 0) where T : struct { return new T[width * height]; }
    }
}
