namespace NorviLor
{
    /// <summary>
    /// 遗物出现的区域
    /// </summary>
    public enum PassiveRagion
    {
        /// <summary>
        /// 遗物房间(商店)
        /// </summary>
        RelicRoom,
    }
}
