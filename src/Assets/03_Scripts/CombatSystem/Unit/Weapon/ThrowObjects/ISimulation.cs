public interface ISimulation
{
}
