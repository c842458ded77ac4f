/*
 * Bounds of the multiplier that the handler interpolates by how far the current karate move has
 * travelled.
 */
namespace SeldaVan
{
  public class BuffKarateShoe : BuffDataMonobehaviour
  {
    public float MultiplierMin = 0.5f;
    public float MultiplierMax = 2f;
  }
}
