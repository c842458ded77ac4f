/*
 * Lists the routes a player can pick in camp, with None as the unset value.
 */
namespace ProceduralDungeon
{
    // 营地里玩家选择的路线，None 表示未选
    public enum CampRoute
    {
        None,
        Weapon,
        Resource,
        Ability,
    }
}
