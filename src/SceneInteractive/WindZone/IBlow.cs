public interface IBlow
{
}
