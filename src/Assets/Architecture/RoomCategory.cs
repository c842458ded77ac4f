/*
 * Room kinds for the dungeon layout. None is the default value 0.
 */
namespace ProceduralDungeon {
    // 房间类型，数据库的 block 方案表中以名字保存
    public enum RoomCategory {
        None,
        Battle,
        Boss,
        Chest,
        Event,
        Relics,
        Safe,
        Teleport,
        Tutorial1,
        Tutorial2,
        TutorialUseItem,
    }
}
