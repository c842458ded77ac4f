namespace NorviLor
{
    /// <summary>
    /// 可被踢走的投掷物
    /// </summary>
    public interface IKickable
    {
        /// <summary>
        /// This is the interface's own instance method, distinct from the static Object.Destroy.
        /// </summary>
        void Destroy();
    }
}
