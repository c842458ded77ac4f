public interface IFireRaiser
{
}
