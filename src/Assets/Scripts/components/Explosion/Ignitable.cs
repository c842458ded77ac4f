public interface Ignitable
{
}
