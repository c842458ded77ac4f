// What the game's scenes and prefabs hold, as code: Unity would load these objects from
// scene and prefab files, which are engine assets and not part of the scripts.
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Scenes
{
    public static void Register()
    {
        Resources.Register("Autoload/RewiredInputManager", Prefab("RewiredInputManager", typeof(Rewired.InputManager)));

        SceneManager.Register("Boot", () =>
        {
            new GameObject("GameInit").AddComponent<GameInit>();
        });
    }

    /// <summary>A prefab: built inactive, then taken out of the scene.</summary>
    static GameObject Prefab(string name, params System.Type[] components)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        foreach (var c in components) go.AddComponent(c);
        return Resources.MakeAsset(go);
    }
}
