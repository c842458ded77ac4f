/*
 * Root protobuf message of the save file. PrefsUtil pads Records to RecordCount and clamps Index
 * into range.
 */
using System.Collections.Generic;
using ProtoBuf;
using SCBUI;
using SCBUtility;

/// <summary>
/// 存档文件内容: 8个存档位, 当前存档位, 游戏设置
/// </summary>
[ProtoContract]
public class SaveData
{
    public const int RecordCount = 8;

    [ProtoMember(1)]
    public List<GameStats> Records = new List<GameStats>();

    [ProtoMember(2)]
    public int Index;

    [ProtoMember(3)]
    public UISettings.Data Settings;
}
