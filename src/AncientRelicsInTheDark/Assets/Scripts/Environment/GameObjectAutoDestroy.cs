/*
 * Each enable schedules Recycle after Sceonds. Recycle hands the object to the WorldSpaceCanvas
 * cache under resourcePath when that is set, and otherwise destroys it.
 */
using UnityEngine;

public class GameObjectAutoDestroy : MonoBehaviour
{
    public float Sceonds = 1.0f;
    [SerializeField]
    private string resourcePath;

    private void OnEnable()
    {
        Invoke("Recycle", Sceonds);
    }
    private void Recycle()
    {
        if (!string.IsNullOrWhiteSpace(resourcePath))
            Mivador.CurrentBaseT<WorldSpaceCanvas>.current.CacheObject(resourcePath, this.gameObject);
        else
            Destroy(gameObject);
    }
}
