public interface IExplode
{
}
