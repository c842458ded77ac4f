namespace ProceduralDungeon
{
    // 营地奖励的进度，由 Fungus 以字符串设置
    public enum CampBonus
    {
        Chat,
    }
}
