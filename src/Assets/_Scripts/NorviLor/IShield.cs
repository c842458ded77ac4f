namespace NorviLor
{
    /// <summary>
    /// 护盾: 抵挡伤害, 随时间消失
    /// </summary>
    public interface IShield
    {
        /// <summary>
        /// ID and Duration are read-only; the shield changes only through Block and Step.
        /// </summary>
        string ID { get; }

        float Duration { get; }

        /// <summary>
        /// 抵挡伤害, 返回剩余的伤害
        /// </summary>
        int Block(int damage);

        /// <summary>
        /// 经过 deltaTime, 返回护盾是否仍然有效
        /// </summary>
        bool Step(float deltaTime);
    }
}
