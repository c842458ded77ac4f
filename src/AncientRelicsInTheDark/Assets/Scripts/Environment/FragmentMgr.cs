/*
 * The first Awake of any instance loads a Resources prefab and keeps one hidden, unsaved copy at
 * the origin across scene loads. The static flag makes later instances skip this.
 */
using UnityEngine;


[Mivador.MRC]
public class FragmentMgr : MonoBehaviour
{
    static bool _Init;

    void Awake()
    {
        if (_Init) return;
        _Init = true;

        var rsc = Resources.Load("Environment/Platform-Cube") as GameObject;
        if (rsc != null)
        {
            var go = GameObject.Instantiate(rsc);
            go.transform.position = Vector3.zero;
            go.hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;

            GameObject.DontDestroyOnLoad(go);
        }
    }
}
