/*
 * Builds a fog-of-war overlay from a RoomMark's data and shows it on this object's renderer. SetUp
 * has to run first: it sizes the quad to half the room's world size, builds the fog texture and
 * loads the shader materials. DrawEdgeFog then binds that texture to the output material.
 */
using UnityEngine;
namespace LordeTo
{
	public class DrawFogOfWarBasedTileMap : MonoBehaviour
	{
		private RoomMark UnitMarks;

		private Material AlphaCutMat;

		private Shader AlphaCutShader;

		private Material OutputMat;

		private Shader BlurShader;

		private Material BlurMaterial;

		private Texture2D fogTexture;

		public void SetUp(RoomMark marks)
		{
			UnitMarks = marks;
			OutputMat = base.gameObject.GetComponent<Renderer>().material;
			fogTexture = UnitMarks.ToFogOfWarTex();
			// Each axis is halved, so a WorldSize of (20, 10) becomes a local scale of (10, 5, 1).
			base.gameObject.transform.localScale = new Vector3(UnitMarks.WorldSize.x * 0.5f, UnitMarks.WorldSize.y * 0.5f, 1f);
			AlphaCutShader = Resources.Load<Shader>("FogOfWarTileMapShader");
			AlphaCutMat = new Material(AlphaCutShader);
			BlurShader = Resources.Load<Shader>("BlurShader");
			BlurMaterial = new Material(BlurShader);
		}

		public void DrawEdgeFog(float blurSize, int iterations)
		{
			// A texture with no width or height has nothing to show, so the material is left as it
			// was.
			if (fogTexture.width == 0 || fogTexture.height == 0)
			{
				return;
			}
			OutputMat.SetTexture("_OutputTex", fogTexture);
		}

		/// <summary>
		/// Takes ownership of inputRT and releases it after copying it. The caller must release the
		/// returned temporary texture. With zero iterations the result is just a bilinear copy of
		/// the input.
		/// </summary>
		private RenderTexture blurRT(RenderTexture inputRT, float blurSize, int iterations)
		{
			int width = inputRT.width;
			int height = inputRT.height;
			RenderTexture temporary = RenderTexture.GetTemporary(width, height, 0);
			temporary.filterMode = FilterMode.Bilinear;
			Graphics.Blit(inputRT, temporary);
			RenderTexture.ReleaseTemporary(inputRT);
			// Each iteration runs two passes, pass 0 and then pass 1 of the blur material. It
			// ping-pongs between temporary textures and releases each source as soon as it has
			// been read.
			for (int i = 0; i < iterations; i++)
			{
				BlurMaterial.SetFloat("_BlurSize", blurSize);
				RenderTexture temporary2 = RenderTexture.GetTemporary(width, height, 0);
				Graphics.Blit(temporary, temporary2, BlurMaterial, 0);
				RenderTexture.ReleaseTemporary(temporary);
				temporary = temporary2;
				temporary2 = RenderTexture.GetTemporary(width, height, 0);
				Graphics.Blit(temporary, temporary2, BlurMaterial, 1);
				RenderTexture.ReleaseTemporary(temporary);
				temporary = temporary2;
			}
			return temporary;
		}
	}
}
