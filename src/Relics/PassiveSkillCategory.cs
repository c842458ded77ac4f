using System;

namespace NorviLor
{
    /// <summary>
    /// 遗物类别, 按位组合; 数值即 skill_category 表的 id
    /// </summary>
    [Flags]
    public enum PassiveSkillCategory
    {
        通用 = 1,
        单手剑 = 2,
        双手剑 = 4,
        锤 = 8,
        弓 = 16,
        回力刀 = 32,
        空手道 = 64,
    }
}
