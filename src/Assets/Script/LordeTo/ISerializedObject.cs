/*
 * Declares a single hook, SetAsEmpty, that implementers use to put themselves into their empty
 * state.
 */
namespace LordeTo
{
    /// <summary>
    /// 房间里随存档变化的物件，已访问过的房间重建时置为空
    /// </summary>
    public interface ISerializedObject
    {
        void SetAsEmpty();
    }
}
