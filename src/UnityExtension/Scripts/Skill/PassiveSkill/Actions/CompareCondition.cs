namespace NorviLor {
    /// <summary>
    /// 数量与阈值的比较方式
    /// </summary>
    public enum CompareCondition {
        LESS,
        EQUAL,
        GREATER,
    }
}
