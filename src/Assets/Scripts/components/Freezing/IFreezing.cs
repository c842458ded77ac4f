public interface IFreezing
{
}
