using System;

namespace SeldaVan
{
    /// <summary>
    /// 单位朝向 (可组合: 斜向 = 上/下 + 左)
    /// NORTH / SOUTH 为只分南北两面的单位所用
    /// </summary>
    [Flags]
    public enum UnitOrientation
    {
        NONE = 0,
        None = NONE,
        UP = 1,
        DOWN = 2,
        LEFT = 4,
        RIGHT = 8,
        UPLEFT = UP | LEFT,
        DOWNLEFT = DOWN | LEFT,
        NORTH = 16,
        SOUTH = 32,
    }

    public static class UnitOrientationExtension
    {
        /// <summary>
        /// 是否包含 flags 中的全部朝向
        /// </summary>
        public static bool BothHaveIt(this UnitOrientation orientation, UnitOrientation flags)
        {
            return (orientation & flags) == flags;
        }
    }
}
