public interface IGameAction
{
}
