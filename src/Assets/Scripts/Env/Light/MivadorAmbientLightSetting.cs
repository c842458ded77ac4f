/*
 * Sets the scene's ambient light to AmbientColor in both Awake and Start.
 */
using UnityEngine;

public class MivadorAmbientLightSetting : MonoBehaviour {
    public Color AmbientColor;

    void Awake()
    {
        RenderSettings.ambientLight = AmbientColor;
    }

    void Start () {
        RenderSettings.ambientLight = AmbientColor;
    }
}
