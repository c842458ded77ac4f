/*
 * Serializes objects to protobuf bytes with a private runtime model that registers each type the
 * first time it is used.
 */
using System.IO;
using System.Linq;
using ProtoBuf.Meta;

namespace Mivador
{
    /// <summary>
    /// protobuf序列化工具
    /// </summary>
    public static class ProtoHelper
    {
        static readonly RuntimeTypeModel model = RuntimeTypeModel.Create();

        public static byte[] Serialize<T>(T obj)
        {
            using (var ms = new MemoryStream())
            {
                // The first call for T adds it with its public fields as members, named in the
                // order reflection returns them; later calls reuse that layout.
                if (!model.IsDefined(typeof(T)))
                    model.Add(typeof(T), false).Add(typeof(T).GetFields().Select(f => f.Name).ToArray());
                model.Serialize(ms, obj);
                return ms.ToArray();
            }
        }
    }
}
