/*
 * Two values choosing which half coordinate system bullet data uses.
 */
namespace Mivador
{
    /// <summary>
    /// 弹幕数据的坐标系
    /// </summary>
    public enum CoordinateSystem
    {
        LeftHalfCoordinateSystem,
        RightHalfCoordinateSystem
    }
}
