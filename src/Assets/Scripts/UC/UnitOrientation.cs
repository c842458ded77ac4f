namespace SeldaVan
{
    public enum UnitOrientation
    {
    }
}
