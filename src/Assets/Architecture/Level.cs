/*
 * Bit flags: LvTotal combines all four levels, value 15.
 */
namespace ProceduralDungeon {
    // 层，门配置可以接受多个层
    [System.Flags]
    public enum Level {
        Lv1 = 1 << 0,
        Lv2 = 1 << 1,
        Lv3 = 1 << 2,
        Lv4 = 1 << 3,
        LvTotal = Lv1 | Lv2 | Lv3 | Lv4,
    }
}
