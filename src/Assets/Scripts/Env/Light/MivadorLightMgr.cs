/*
 * Keeps one ambient colour per Room and applies their sum to the scene's flat ambient light.
 * Adding, replacing, removing or clearing a room's colour recomputes it at once.
 */
using System.Collections.Generic;
using UnityEngine;
using LordeTo;
using Mivador;

public class MivadorLightMgr : Singleton<MivadorLightMgr>
{
    Dictionary<Room, Color> _DictAmbientColor = new Dictionary<LordeTo.Room, Color>();
    Color _color = new Color(1, 1, 1, 1);
	private MivadorLightMgr()
    {

    }

    public Color AmbientColor
    {
        get
        {
            return _color;
        }
    }

    public void SetRoomAmbientLightColor(Room room, Color c)
    {
        _DictAmbientColor[room] = c;
        UpdateAmbientLightColor();
    }

    public void RemoveRoomAmbientLightColor(Room room)
    {
        if(_DictAmbientColor.ContainsKey(room))
        {
            _DictAmbientColor.Remove(room);
        }
        UpdateAmbientLightColor();
    }

    public void Clear()
    {
        _DictAmbientColor.Clear();
        UpdateAmbientLightColor();
    }

    void UpdateAmbientLightColor()
    {
        // Sums from zero, clamps RGB to 0–1 and forces alpha to 1. For example, (0.6, 0.2, 0) plus
        // (0.6, 0.3, 0.1) gives (1, 0.5, 0.1). With no rooms the ambient light is black.
        _color.r = _color.g = _color.b = _color.a = 0;
        foreach (var pair in _DictAmbientColor)
        {
            _color += pair.Value;
        }

        _color.r = Mathf.Clamp01(_color.r);
        _color.g = Mathf.Clamp01(_color.g);
        _color.b = Mathf.Clamp01(_color.b);
        _color.a = 1;

        RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
        RenderSettings.ambientLight = _color;
        RenderSettings.ambientIntensity = 1;
    }
}
