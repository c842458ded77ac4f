public interface ICommonDamage
{
}
