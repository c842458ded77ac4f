/*
 * Creates a single instance of T on first access, using its public parameterless constructor, and
 * returns that instance on every later access.
 */
namespace Mivador
{
    /// <summary>
    /// 共享实例: 第一次访问时创建
    /// </summary>
    public class Share<T> where T : class, new()
    {
        private static T _shared;

        public static T shared
        {
            get
            {
                if (_shared == null)
                {
                    _shared = new T();
                }
                return _shared;
            }
        }
    }
}
