/*
 * Generic base for network action messages, where T is the derived class itself so protobuf
 * serializes and deserializes the concrete type. Send serializes the object, prefixes the 4-byte
 * message ID parsed from the class name, and passes the buffer to GameNetWorkMgr. OnMsg, called by
 * the dispatcher on its registered instance, deserializes a new T from the bytes after the prefix
 * and calls Response on that new object. The registered instance's own fields are not read.
 */
using ProtoBuf;
using System;
using System.IO;
using System.Text;
using Mivador;

public abstract class GameActionBase<T> : IGameAction where T : GameActionBase<T>
{
    //每个直接派生类对应的MsgIDBuf不同
    static byte[] MsgIDBuf;

    /// <summary>
    /// 发送
    /// </summary>
    public void Send()
    {
        byte[] content = Serialize();

        // An empty serialization result means no message is sent at all.
        if (content == null || content.Length == 0)
        {
            return;
        }

        // A 10-byte body yields a 14-byte message: the ID in bytes 0 to 3 and the body from index
        // 4.
        byte[] msg = new byte[content.Length + 4];

        Buffer.BlockCopy(GetMsgID(), 0, msg, 0, 4);
        Buffer.BlockCopy(content, 0, msg, 4, content.Length);

        GameNetWorkMgr.shared.Send(msg);
    }

    /// <summary>
    /// 接受
    /// </summary>
    /// <param name="msg"></param>
    public void OnMsg(byte[] msg, int playerID)
    {
        // The buffer still starts with the 4-byte ID here; DeSerialize skips it.
        T inst = DeSerialize(msg);

        if (inst == null) return;

        inst.Response(playerID);
    }

    /// <summary>
    /// 派生类进行实际响应工作
    /// </summary>
    protected abstract void Response(int playerID);    

    /// <summary>
    /// 反序列化
    /// </summary>
    /// <param name="content"></param>
    /// <returns></returns>
    protected T DeSerialize(byte[] content)
    {
        T info = default(T);

        using (MemoryStream ms = new MemoryStream())
        {
            // Copies everything after the 4-byte ID prefix into the stream.
            ms.Write(content, 4, content.Length - 4);
            ms.Position = 0;
            //转换为具体类 
            info = Serializer.Deserialize<T>(ms);
        }

        return info;
    }

    /// <summary>
    /// 序列化
    /// </summary>
    protected byte[] Serialize()
    {
        byte[] bufResult = null;

        using (MemoryStream ms = new MemoryStream())
        {
            // The cast succeeds because the constraint makes T the runtime class of this object.
            ProtoBuf.Serializer.Serialize<T>(ms, this as T);
            ms.Position = 0;
            // ToArray returns the whole stream contents regardless of Position.
            bufResult = ms.ToArray();
        }

        return bufResult;
    }

    //通过 类名中的 ID 获取 消息ID
    protected byte[] GetMsgID()
    {
        // A static field is separate for each closed generic type, so each message class caches
        // its own ID bytes after the first call.
        if (MsgIDBuf != null)
        {
            return MsgIDBuf;
        }

        string[] ids = this.GetType().Name.Split(new char[] { '_' });

        if (ids.Length <= 0) return null;

        int id = 0;
        // Takes the second underscore-separated part of the name: "GameAction_0003_PlayerPosSync"
        // gives 3. A part that does not parse leaves the ID at 0.
        Int32.TryParse(ids[1], out id);
        MsgIDBuf = BitConverter.GetBytes(id);

        return MsgIDBuf;
    }


}
