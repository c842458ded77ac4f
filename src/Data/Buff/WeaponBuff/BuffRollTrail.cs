/*
 * Trail particle prefab that the handler spawns when a roll begins and stops when the roll ends.
 */
namespace SeldaVan
{
  public class BuffRollTrail : BuffDataMonobehaviour
  {
    public NorviLor.TrailParticle Prefab;
  }
}
