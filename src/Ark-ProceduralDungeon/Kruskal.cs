/*
 * Static Kruskal holder whose nested Edge class declares no members.
 */
namespace ProceduralDungeon
{
    /// <summary>
    /// Static holder with no members of its own.
    /// </summary>
    public static class Kruskal
    {
        /// <summary>
        /// Nested class with an empty body.
        /// </summary>
        public class Edge
        {
        }
    }
}
