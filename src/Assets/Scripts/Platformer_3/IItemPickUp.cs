public interface IItemPickUp
{
}
