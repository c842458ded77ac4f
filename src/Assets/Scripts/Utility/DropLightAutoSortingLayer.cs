/*
 * Keeps a mesh renderer on the Foreground sorting layer. It sets the layer on Awake and OnEnable
 * and restores it in LateUpdate whenever it differs, using this object's MeshRenderer if none is
 * assigned.
 */
using UnityEngine;

public class DropLightAutoSortingLayer : MonoBehaviour {

    [SerializeField] private MeshRenderer droplight_render;
    public const string target_sorting_layer_name = "Foreground";
    void Awake()
    {
        if (droplight_render == null)
            droplight_render = GetComponent<MeshRenderer>();
        if (droplight_render != null)
            droplight_render.sortingLayerName = target_sorting_layer_name;
    }
    void OnEnable()
    {
        if (droplight_render != null)
            droplight_render.sortingLayerName = target_sorting_layer_name;
    }

    /// <summary>
    /// The editor calls Reset when the component is added or reset, which fills the field.
    /// </summary>
    void Reset()
    {
        droplight_render = GetComponent<MeshRenderer>();
    }
    void LateUpdate()
    {
        if (droplight_render.sortingLayerName != target_sorting_layer_name)
            droplight_render.sortingLayerName = target_sorting_layer_name;
    }
}
