/*
 * Base for network messages: subclasses override Encode to produce bytes, and the base returns an
 * empty array.
 */
using System.Net.Sockets;
using Mivador;


namespace Mivador
{
///<summary>
/// 若想传输一个类，则该类得继承该基类。该基类仅有一个msgID属性，用于表示类的类型
///</summary>
public class NetMsgBase
{

    public MsgID msgID;
    public string str = "";


    public virtual byte[] Encode()
    {
        return new byte[] { };
    }
}
}
