namespace SeldaVan
{
    public enum UnitRank
    {
    }
}
