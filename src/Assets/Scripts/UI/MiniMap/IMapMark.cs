public interface IMapMark
{
}
