/*
 * Example: (2.6, -1.4, 5) with size 0.5 gives (2.5, -1.5, 5), and a size of zero or less returns
 * the position unchanged.
 */
using UnityEngine;

/// <summary>
/// 对齐到网格(x, y按size取整, z不变)
/// </summary>
public static class SnapToGrid
{
    public static Vector3 Snap(Vector3 position, float size)
    {
        if (size <= 0f)
        {
            return position;
        }
        return new Vector3(Mathf.Round(position.x / size) * size, Mathf.Round(position.y / size) * size, position.z);
    }
}
