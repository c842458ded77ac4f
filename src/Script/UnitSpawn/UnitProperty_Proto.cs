using ProtoBuf;

namespace UnitSpawn
{
    /// <summary>
    /// 生成单位所需的属性 (随 GameAction 同步)
    /// </summary>
    [ProtoContract]
    public class UnitProperty_Proto
    {
        /// <summary>
        /// 单位类型, 对应 Resources/Unit/ 下的预制体
        /// </summary>
        [ProtoMember(1)]
        public string UnitTypeID;

        [ProtoMember(2)]
        public int UnitInstanceID = -1;

        [ProtoMember(3)]
        public Vector3_Proto Position = new Vector3_Proto(0f, 0f, 0f);

        [ProtoMember(4)]
        public Vector3_Proto LocalScale = new Vector3_Proto(1f, 1f, 1f);
    }
}
