namespace NorviLor
{
    public interface IPickupCommon
    {
    }
}
