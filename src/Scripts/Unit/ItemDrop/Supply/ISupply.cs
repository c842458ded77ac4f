public interface ISupply
{
}
