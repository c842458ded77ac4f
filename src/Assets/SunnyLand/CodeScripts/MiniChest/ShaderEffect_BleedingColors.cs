/*
 * Full-screen image effect, also run in edit mode. Each camera frame is blitted through a material
 * built from the hidden "BleedingColors" shader, with intensity and shift sent as shader floats
 * every frame.
 */
using UnityEngine;


[ExecuteInEditMode]
public class ShaderEffect_BleedingColors : MonoBehaviour 
{
    public float intensity = 3.0f;
    public float shift = 0.5f;

    private Material material;

    void Awake() 
    {
        material = new Material(Shader.Find("Hidden/BleedingColors"));
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination) 
    {
        material.SetFloat("_Intensity", intensity);
        material.SetFloat("_ValueX", shift);

        Graphics.Blit(source, destination, material);
    }
}
