/*
 * Declares the message IDs, a serializable sample payload class, and a small holder wrapping one
 * Socket.
 */
using System;
using System.Net.Sockets;

namespace Mivador
{
public enum MsgID
{
    None,
    String,
    HelloWorld,

    Disconnect
}

[Serializable]
public class Persona
{
    public string name;
    public int age;
    public string[] Friends;
}

public class SocketInfo
{
    public Socket Socket;

    public SocketInfo(Socket sk)
    {
        Socket = sk;
    }
}

}
