/*
 * Creates point-filtered ARGB32 render textures with a 24-bit depth buffer. One overload sizes the
 * texture from an orthographic camera and assigns it as that camera's target.
 */
using Mivador;
using UnityEngine;

public class RenderTextureMgr : Singleton<RenderTextureMgr> {

    private RenderTextureMgr() { }

    public RenderTexture CreateRenderTexture(int width, int height)
    {
        RenderTexture rt = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
        rt.filterMode = FilterMode.Point;
        rt.Create();
        return rt;
    }

    //根据正交相机的大小求出RenderTexture大小
    public RenderTexture CreateRenderTexture(Camera camOrtho)
    {
        if (!camOrtho.orthographic)
        {
            return null;
        }
        float viewH = camOrtho.orthographicSize;
        var resolution = Screen.currentResolution;

        // orthographicSize is half the view height, so this gives 100 pixels per unit, with the
        // aspect ratio taken from the display. Size 5 on 1920 by 1080 gives 1777 wide by 1000
        // tall.
        int height = (int)(viewH * 200f);
        int width = (int)(height * resolution.width * 1f / resolution.height);
        RenderTexture rt = CreateRenderTexture(width, height);
        camOrtho.targetTexture = rt;

        return rt;
    }
}
