namespace NorviLor
{
    public interface IAimConfig
    {
    }
}
