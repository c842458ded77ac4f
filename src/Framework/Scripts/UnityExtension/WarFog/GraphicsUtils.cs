/*
 * Builds a unit quad mesh, and blurs a render texture in place by passing it back and forth
 * through a temporary buffer with a caller-supplied blur material, widening the sample offset on
 * each pass.
 */
using UnityEngine;

namespace WarFog
{
    /// <summary>
    /// 绘制工具: 单位四边形网格, 贴图模糊
    /// </summary>
    public static class GraphicsUtils
    {
        /// <summary>
        /// 中心在原点, 边长为1的四边形(uv 0~1)
        /// </summary>
        public static Mesh CreateQuad()
        {
            var mesh = new Mesh();
            // Corners run bottom-left, top-left, top-right, bottom-right, so the UVs below match
            // them index for index.
            mesh.vertices = new[]
            {
                new Vector3(-0.5f, -0.5f, 0f),
                new Vector3(-0.5f, 0.5f, 0f),
                new Vector3(0.5f, 0.5f, 0f),
                new Vector3(0.5f, -0.5f, 0f)
            };
            mesh.uv = new[]
            {
                new Vector2(0f, 0f),
                new Vector2(0f, 1f),
                new Vector2(1f, 1f),
                new Vector2(1f, 0f)
            };
            // Two triangles, 0-1-2 and 0-2-3, share the diagonal from bottom-left to top-right.
            mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
            return mesh;
        }

        /// <summary>
        /// 用blurMaterial对texture做iterations次模糊, 每次采样距离按spread递增
        /// </summary>
        public static void Blur(RenderTexture texture, Material blurMaterial, int iterations, float spread)
        {
            if (texture == null || blurMaterial == null || iterations <= 0)
            {
                return;
            }
            // The buffer matches the texture's size but has no depth buffer, and it is released
            // after all passes finish.
            var buffer = RenderTexture.GetTemporary(texture.width, texture.height, 0);
            for (int i = 0; i < iterations; i++)
            {
                // Offset is in texels: with spread 1 the passes use 0.5, 1.5 and 2.5, and dividing
                // by width and height turns that into UV units.
                float offset = 0.5f + i * spread;
                blurMaterial.SetVector("_BlurOffsets", new Vector4(offset / texture.width, offset / texture.height, 0f, 0f));
                Graphics.Blit(texture, buffer, blurMaterial);
                // Copying back means each pass blurs the previous pass's result.
                Graphics.Blit(buffer, texture);
            }
            RenderTexture.ReleaseTemporary(buffer);
        }
    }
}
