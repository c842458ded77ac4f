namespace NorviLor
{
    /// <summary>
    /// 装备部位 (UnitGearMgr 每个部位一件)
    /// </summary>
    public enum GearType
    {
        /// <summary>
        /// Values follow declaration order; inserting a member renumbers every later slot.
        /// </summary>
        Dress,
        Gloves,
        Shoes,
        Necklace,
    }
}
