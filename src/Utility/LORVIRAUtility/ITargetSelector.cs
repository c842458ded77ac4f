namespace SeldaVan
{
    public interface ITargetSelector
    {
    }
}
