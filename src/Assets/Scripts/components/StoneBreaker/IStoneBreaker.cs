public interface IStoneBreaker
{
}
