/*
 * Pickups expose ranking, highlight style, renderer and pickup flags, plus highlight and pickup
 * callbacks.
 */
using UnityEngine;

/// <summary>
/// 可被 ItemPick 拾取/交互的东西
/// </summary>
public interface IItemPickUp
{
    SeldaVan.UnitController TriggerUnitController { get; set; }

    int PickUpPriority { get; }

    bool ShowSfx { get; }

    bool Equippable { get; }

    bool DestroyAfterPickup { get; }

    HighlightMode HighlightMode { get; }

    Renderer Renderer { get; }

    bool Highlight(bool focus);

    void OnPickUp();
}
