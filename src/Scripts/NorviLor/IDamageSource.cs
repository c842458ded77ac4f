namespace NorviLor
{
    public interface IDamageSource
    {
    }
}
