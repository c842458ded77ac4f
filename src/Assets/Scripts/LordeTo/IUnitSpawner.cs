namespace LordeTo
{
    public interface IUnitSpawner
    {
    }
}
