/*
 * Copies each frame of the camera this sits on into a static RenderTexture and passes the image on
 * unchanged. When the texture is missing or the size changes, the old one is released, a new one
 * is made, and OnUpdateScreenTex lets users rebind it.
 */
using System;
using UnityEngine;

/// <summary>
/// 把相机画面拷贝到 outputTex, 供其它材质作为 _ScreenTex 使用; 纹理重建时通知使用者
/// </summary>
public class ScreenTexCapture : MonoBehaviour
{
    public static RenderTexture outputTex;
    public static event Action OnUpdateScreenTex;

    private void OnRenderImage(RenderTexture src, RenderTexture dst)
    {
        if (outputTex == null || outputTex.width != src.width || outputTex.height != src.height)
        {
            if (outputTex != null)
            {
                outputTex.Release();
            }
            outputTex = new RenderTexture(src.width, src.height, 0);
            OnUpdateScreenTex?.Invoke();
        }
        Graphics.Blit(src, outputTex);
        Graphics.Blit(src, dst);
    }
}
