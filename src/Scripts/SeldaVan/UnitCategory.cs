namespace SeldaVan
{
    public enum UnitCategory
    {
    }
}
