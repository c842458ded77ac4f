/*
 * On the attack whose index equals LastAttackIndex, the handler moves the owner Distance units.
 */
namespace SeldaVan
{
  public class BuffMoveOnAttack : BuffDataMonobehaviour
  {
    public int LastAttackIndex = 3;
    public float Distance = 0.2f;
  }
}
