using UnityEngine;

/// <summary>
/// 主相机上的天色混合效果 (颜色见 DaytimeConfig.GetCamMaskColor), 房间可以关闭混合
/// </summary>
public class ScreenBlendWithPenetrate : MonoBehaviour
{
    public bool enableBlend = true;
}
