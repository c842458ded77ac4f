/*
 * Each member uses one bit of the byte, so marks combine with bitwise OR.
 */
namespace LordeTo
{
    // RoomMark 的格子标记，可以组合
    [System.Flags]
    public enum Tile : byte
    {
        None = 0,
        Unit = 1 << 0,
        TransparentFX = 1 << 1,
        EdgeFog = 1 << 2,
        Shadow = 1 << 3,
        Exit = 1 << 4,
        Test = 1 << 5,
    }
}
