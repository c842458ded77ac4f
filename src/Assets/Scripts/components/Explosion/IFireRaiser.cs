/// <summary>
/// 火源: 能点燃可燃物并造成灼烧伤害
/// </summary>
public interface IFireRaiser
{
    /// <summary>
    /// 火势等级, 每蔓延一次减一
    /// </summary>
    int FireRaiserGrade { get; set; }

    /// <summary>
    /// 间歇性的火 (蔓延出来的火)
    /// </summary>
    bool Intermittent { get; set; }

    float DamageInterval { get; }

    bool KnockBack { get; }

    float KnockBackDistance { get; }
}
