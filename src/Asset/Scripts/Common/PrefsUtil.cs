/*
 * Keeps the whole save file in memory and moves it to and from a swappable storage backend as
 * protobuf bytes. SaveData loads on first access. Initialize repairs what it reads so Records has
 * at least RecordCount non-null entries and Index points inside the list. Export writes the same
 * bytes as Save, but always to a local file.
 */
using System;
using System.IO;
using ProtoBuf;
using SCBUI;
using SCBUtility;
using UnityEngine;

/// <summary>
/// 存档: 读写SaveData(protobuf), 默认存于Application.persistentDataPath, 有Steam时由SteamCloud换成云存储
/// </summary>
public static class PrefsUtil
{
    private const string SaveKey = "save.dat";
    private const string ExportFile = "save_export.dat";

    /// <summary>
    /// Null until first read. Initialize uses whichever backend is set at that moment, so swapping
    /// StorageBackend later does not reload it.
    /// </summary>
    private static SaveData _saveData;

    /// <summary>
    /// 存储后端
    /// </summary>
    public static IPrefs StorageBackend { get; set; } = new FilePrefs();

    public static SaveData SaveData
    {
        get
        {
            if (_saveData == null)
            {
                Initialize();
            }
            return _saveData;
        }
    }

    /// <summary>
    /// 当前存档位的数据
    /// </summary>
    public static GameStats CurSaveData
    {
        get { return SaveData.Records[SaveData.Index]; }
    }

    /// <summary>
    /// 从存储后端读取存档, 没有时新建
    /// </summary>
    public static void Initialize()
    {
        SaveData data = null;
        byte[] bytes = StorageBackend.Load(SaveKey);
        if (bytes != null && bytes.Length > 0)
        {
            try
            {
                using (var ms = new MemoryStream(bytes))
                {
                    data = Serializer.Deserialize<SaveData>(ms);
                }
            }
            catch (Exception e)
            {
                // Broken bytes are replaced in memory by a new save. The stored copy is
                // overwritten only at the next Save.
                Debug.LogError("PrefsUtil: the save data is broken, a new one is created. " + e.Message);
                data = null;
            }
        }
        if (data == null)
        {
            data = new SaveData();
        }
        if (data.Records == null)
        {
            data.Records = new System.Collections.Generic.List<GameStats>();
        }
        for (int i = 0; i < data.Records.Count; i++)
        {
            if (data.Records[i] == null)
            {
                data.Records[i] = GameStats.Create();
            }
        }
        // Shorter lists are padded, while longer ones are kept as they are.
        while (data.Records.Count < SaveData.RecordCount)
        {
            data.Records.Add(GameStats.Create());
        }
        // Records now has at least 8 entries, so the upper bound is valid. A stored Index of 12
        // becomes 7, and -1 becomes 0.
        data.Index = Mathf.Clamp(data.Index, 0, data.Records.Count - 1);
        if (data.Settings == null)
        {
            data.Settings = UISettings.Data.LoadFromPrefs();
        }
        _saveData = data;
    }

    public static void Save()
    {
        StorageBackend.Save(SaveKey, Serialize());
    }

    /// <summary>
    /// 导出存档到本地文件(不论存储后端)
    /// </summary>
    public static void Export()
    {
        string path = Path.Combine(Application.persistentDataPath, ExportFile);
        File.WriteAllBytes(path, Serialize());
        Debug.Log("PrefsUtil: save data exported to " + path);
    }

    private static byte[] Serialize()
    {
        using (var ms = new MemoryStream())
        {
            // Reading the SaveData property means a save before any load first reads the backend
            // and then writes that data back.
            Serializer.Serialize(ms, SaveData);
            return ms.ToArray();
        }
    }

    /// <summary>
    /// 本地文件存储: Application.persistentDataPath/key
    /// </summary>
    private class FilePrefs : IPrefs
    {
        public byte[] Load(string key)
        {
            string path = Path.Combine(Application.persistentDataPath, key);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        public void Save(string key, byte[] value)
        {
            string path = Path.Combine(Application.persistentDataPath, key);
            string temp = path + ".tmp";
            // Writing to a temp file and then moving it over the target leaves the previous save
            // intact if the write is interrupted.
            File.WriteAllBytes(temp, value);
            File.Move(temp, path, true);
        }
    }
}
