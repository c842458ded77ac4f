/// <summary>
/// 网络同步的动作, ActionDispatcher 按消息ID分发
/// </summary>
public interface IGameAction
{
    void OnMsg(byte[] msg, int playerID);
}
