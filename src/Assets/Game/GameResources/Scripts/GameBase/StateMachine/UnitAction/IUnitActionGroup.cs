namespace SeldaVan
{
    public interface IUnitActionGroup
    {
    }
}
