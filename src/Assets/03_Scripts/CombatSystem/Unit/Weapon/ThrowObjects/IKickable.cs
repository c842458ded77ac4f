namespace NorviLor
{
    public interface IKickable
    {
    }
}
