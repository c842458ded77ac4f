// Stand-in for UnityEngine.Assertions: the game imports the namespace but calls none of its members.
namespace UnityEngine.Assertions
{
    public static class Assert { }
}
