namespace UnitSpawn
{
    public interface ISpawnUnit
    {
    }
}
