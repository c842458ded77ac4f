/*
 * Post-processes the camera image by blitting it through a material built from m_shader. It feeds
 * _Distance and _Alpha every frame, and it also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DoubleImageEffect : MonoBehaviour
{
    [SerializeField] private Shader m_shader;
    [SerializeField] private float m_distance = 0;
    [SerializeField] private float m_alpha = 0;

    private Material material;

    void OnEnable()
    {
        material = new Material(m_shader);
        // Keeps the runtime-created material out of saved scenes.
        material.hideFlags = HideFlags.DontSave;
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        material.SetFloat("_Distance", m_distance);
        material.SetFloat("_Alpha", m_alpha);
        Graphics.Blit(source, destination, material);
    }
}
