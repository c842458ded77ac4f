// The Rewired input manager prefab (Resources "Autoload/RewiredInputManager", instantiated by the game's
// InputMgrHelper): of the game's input asset, which map categories bind each action the code names.
using Rewired;
using UnityEngine;

public static partial class Scenes
{
    static readonly string[] UIActions = { "UISubmit", "UICancel", "UIHorizontal", "UIVertical" };

    static GameObject RewiredInputManager()
    {
        var prefab = Prefab("RewiredInputManager", typeof(InputManager));
        var input = prefab.GetComponent<InputManager>();
        Map(input, "Default", "Horizontal", "vertical", "Vertical", "Atk", "Roll", "Interact", "Pause", "Consume", "WeaponSkill", "SpecialSkill", "Aim",
            "PreWeapon", "NextWeapon", "PreItem", "NextItem", "Item1", "Item2", "Item3", "Item4", "MiniMap", "OK", "Cancel", "Confirm", "ArrowU", "ArrowD", "ArrowL", "ArrowR");
        Map(input, "Menu");
        Map(input, "Dialog", "OK", "Cancel", "Confirm", "Atk", "Interact", "Roll");
        Map(input, "Pause", "Pause", "Cancel", "PageUp", "PageDown");
        Map(input, "ItemShop", "Cancel", "Confirm");
        Map(input, "Swapweapon", "Cancel", "Confirm", "NextWeapon");
        Map(input, "Minimap", "MinimapH", "MinimapV", "MinimapZoomIn", "MinimapZoomOut", "TeleportL", "TeleportR");
        return prefab;
    }

    /// <summary>A map category: the UI's actions (except on the mini-map) and its own.</summary>
    static void Map(InputManager input, string category, params string[] actions)
    {
        var map = new MapCategory { name = category };
        if (category != "Minimap") map.actions.AddRange(UIActions);
        map.actions.AddRange(actions);
        input.mapCategories.Add(map);
    }
}
