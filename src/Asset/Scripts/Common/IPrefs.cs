/// <summary>
/// 存档的存储后端(本地文件, Steam云)
/// </summary>
public interface IPrefs
{
    /// <summary>
    /// 没有数据时返回null
    /// </summary>
    byte[] Load(string key);

    void Save(string key, byte[] value);
}
