/*
 * Named test-scene entry with a Select that returns strings, a Select that takes an index, and
 * Deselect.
 */
namespace Test
{
    /// <summary>
    /// 测试场景中可选择并播放动作的一项
    /// </summary>
    public interface ITestItem
    {
        string Name { get; }

        string[] Select();

        void Select(int index);

        void Deselect();
    }
}
