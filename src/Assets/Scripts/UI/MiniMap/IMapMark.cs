using UnityEngine;

/// <summary>
/// 小地图上的标记
/// </summary>
public interface IMapMark
{
    Sprite Icon { get; }

    /// <summary>
    /// 不开鹰眼也显示
    /// </summary>
    bool ShowAlways { get; }

    bool Available { get; }
}
