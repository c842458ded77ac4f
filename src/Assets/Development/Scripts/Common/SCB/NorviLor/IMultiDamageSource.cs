namespace NorviLor
{
    public interface IMultiDamageSource
    {
    }
}
