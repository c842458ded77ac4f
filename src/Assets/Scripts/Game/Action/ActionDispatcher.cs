/*
 * Routes each incoming network message to a handler chosen by the 4-byte ID at its start. When the
 * singleton is set up, it scans the executing assembly for concrete IGameAction classes, creates
 * one instance of each and keys it by the number after the first underscore in the class name.
 * Dispatch reads the leading int and hands the whole buffer and the sender's player ID to that
 * instance's OnMsg.
 */
using Mivador;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

public class ActionDispatcher : Singleton<ActionDispatcher>
{
    /// <summary>
    /// 接受网络  主机转发的信息BUF
    /// </summary>
    byte[] _msgIDBuf = new byte[4];

    Dictionary<int, IGameAction> _dictActions = new Dictionary<int, IGameAction>();

    ActionDispatcher() { }

    /// <summary>
    /// 只有实例化后才能调用
    /// </summary>
    protected override void InitDataAfterInstance()
    {
        //通过命名约定，将实现 IGameAction 接口的类用ID 作为key进行存储
        Type type = typeof(IGameAction);
        // Takes the second underscore-separated part of the type name:
        // "GameAction_0103_UnitDoAction" gives "0103", parsed to 103. A name with no underscore or
        // a non-numeric part gives 0, which the filter below drops.
        Func<string, int> ParseID = (string name) =>
        {
            var strs = name.Split('_');
            if (strs != null && strs.Length > 1)
            {
                int id = 0;
                Int32.TryParse(strs[1], out id);
                return id;
            }

            return 0;
        };
        // Activator.CreateInstance needs a public parameterless constructor, and two classes whose
        // names carry the same ID make ToDictionary throw.
        _dictActions = Assembly.GetExecutingAssembly().GetTypes()
            .Where(m => m.GetInterfaces().Contains(type) && m.IsClass && !m.IsAbstract)
            .Select(m => new { ID = ParseID(m.Name), Instance = Activator.CreateInstance(m) as IGameAction })
            .Where(m => m.Instance != null && m.ID > 0)
            .ToDictionary(k => k.ID, v => v.Instance);

        _dictActions = _dictActions == null ? new Dictionary<int, IGameAction>() : _dictActions;
    }

    public void Dispatch(byte[] content, int playerID)
    {
        if (content == null || content.Length < 4)
        {
            Logging.LogError("corrupted network data");

            return;
        }
        Array.Copy(content, _msgIDBuf, 4);

        // The ID is read in the machine's byte order, the same order BitConverter.GetBytes uses
        // when GameActionBase.Send writes it.
        int msgID = BitConverter.ToInt32(_msgIDBuf, 0);

        IGameAction action = null;
        if (_dictActions.TryGetValue(msgID, out action))
        {
            // The handler receives the full buffer with the ID prefix still in place;
            // GameActionBase.DeSerialize skips those first 4 bytes itself.
            action.OnMsg(content, playerID);

            return;
        }

        Logging.LogError("can not recognize network msg ID {0}", msgID);
    }

}
