/*
 * Protobuf save record of a weapon. The ProtoMember numbers are wire tags, so renumbering them
 * breaks reading existing saves.
 */
using ProtoBuf;
using SeldaVan;

namespace NorviLor
{
    /// <summary>
    /// 武器存档: 预制体名, 强化次数与附加的 buff
    /// </summary>
    [ProtoContract]
    public class WeaponStats
    {
        [ProtoMember(1)]
        public string PrefabName;

        [ProtoMember(2)]
        public int EnhanceCount;

        [ProtoMember(3)]
        public BuffProperties[] Buffs;
    }
}
