using System.IO;
using ProtoBuf;

namespace Mivador
{
    /// <summary>
    /// protobuf序列化工具
    /// </summary>
    public static class ProtoHelper
    {
        public static byte[] Serialize<T>(T obj)
        {
            using (var ms = new MemoryStream())
            {
                Serializer.Serialize(ms, obj);
                return ms.ToArray();
            }
        }
    }
}
