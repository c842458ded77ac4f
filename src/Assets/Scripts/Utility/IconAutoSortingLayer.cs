/*
 * Keeps a sprite on the AboveUnit sorting layer. It sets the layer on Awake and OnEnable and
 * restores it in LateUpdate whenever it differs, using this object's SpriteRenderer if none is
 * assigned.
 */
using UnityEngine;

public class IconAutoSortingLayer : MonoBehaviour
{

    [SerializeField] private SpriteRenderer icon_sprite;
    public const string target_sorting_layer_name = "AboveUnit";
    public void Awake()
    {
        if (icon_sprite == null)
            icon_sprite = GetComponent<SpriteRenderer>();
        if (icon_sprite != null)
            icon_sprite.sortingLayerName = target_sorting_layer_name;
    }
    void OnEnable()
    {
        if (icon_sprite != null)
            icon_sprite.sortingLayerName = target_sorting_layer_name;
    }
    /// <summary>
    /// The editor calls Reset when the component is added or reset.
    /// </summary>
    void Reset()
    {
        icon_sprite = GetComponent<SpriteRenderer>();
    }
    void LateUpdate()
    {
        if (icon_sprite.sortingLayerName != target_sorting_layer_name)
            icon_sprite.sortingLayerName = target_sorting_layer_name;
    }
}
