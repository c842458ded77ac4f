namespace LordeTo
{
    /// <summary>
    /// 可解锁的商人
    /// </summary>
    public enum Dealer
    {
        /// <summary>
        /// Unity serializes enum fields as integers, so new members go at the end.
        /// </summary>
        Drug,
        Item,
        Weapon,
    }
}
