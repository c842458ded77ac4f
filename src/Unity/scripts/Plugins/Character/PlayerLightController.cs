/*
 * Drives the player light from the ambient colour. Each frame the colour is converted to HSV, and
 * the stored original intensity is scaled by one minus brightness, so darker surroundings give a
 * stronger light. The result is capped at MaxIntensity. Below 0.01 the light and its object are
 * switched off.
 */
using UnityEngine;
using Mivador;

public class PlayerLightController : MonoBehaviour {
  public float MaxIntensity = 2.5f;
  public Light TheLight;
  public Animator Animator;

  private float _orgIntensity;
  private Color _color;

  Color RGBConvertToHSV(Color rgb) {
    float r = rgb.r;
    float g = rgb.g;
    float b = rgb.b;
		
    // The result stores hue in degrees in r, saturation in g and value in b. Alpha comes from
    // _color.
    Color hsv = _color;
    float max = Mathf.Max(r, Mathf.Max(g, b));
    float min = Mathf.Min(r, Mathf.Min(g, b));
    if (r == max) hsv.r = (g - b) / (max - min);
    if (g == max) hsv.r = 2f + (b - r) / (max - min);
    if (b == max) hsv.r = 4f + (r - g) / (max - min);
    hsv.r = hsv.r * 60f;
    if (hsv.r < 0f) hsv.r = hsv.r + 360f;
    hsv.b = max;
    hsv.g = (max - min) / max;
    return hsv;
  }

  void Awake () {
    _orgIntensity = TheLight.intensity;
    TheLight.intensity = 0;
  }

  void Update () {
    Color hsv = RGBConvertToHSV (Singleton<MivadorLightMgr>.shared.AmbientColor);
    float intensity = _orgIntensity * Mathf.Clamp01 (1 - hsv.b);
    TheLight.intensity = Mathf.Clamp (intensity, 0, MaxIntensity);
    bool enabled = TheLight.intensity > 0.01f;
    TheLight.enabled = enabled;
    TheLight.gameObject.SetActive (enabled);
  }
}
