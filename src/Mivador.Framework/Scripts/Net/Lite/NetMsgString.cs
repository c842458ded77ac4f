/*
 * Encodes a string message by copying str into S, then serializing itself.
 */
using System.Net.Sockets;

namespace Mivador
{
public class NetMsgString:NetMsgBase
{
    public string S;
    public override byte[] Encode()
    {
        S = str;
        return ProtoHelper.Serialize<NetMsgString>(this);
    }
}
}
