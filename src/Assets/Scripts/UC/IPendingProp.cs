namespace SeldaVan
{
    public interface IPendingProp
    {
    }
}
