namespace SeldaVan
{
    public interface IItemDrop
    {
    }
}
