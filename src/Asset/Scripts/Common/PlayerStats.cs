/*
 * Protobuf snapshot of a player unit's HP, captured by Save and restored by Load.
 */
using ProtoBuf;
using SeldaVan;

namespace SCBUtility {
	[ProtoContract]
	public class PlayerStats { // 存档中的玩家属性
		
		[ProtoMember(1)]
		public int HPMax; // 生命上限

		[ProtoMember(2)]
		public int HP; // 当前生命

		// 记录玩家单位当前的属性
		public static PlayerStats Save( UnityEngine.GameObject player ) {
			var uc = player ? player.GetComponent<UnitController>() : null;
			return uc ? new PlayerStats { HPMax = uc.HPMAX, HP = uc.CurrentHP } : null;
		}

		// 把存档的属性还原到玩家单位上
		public void Load( UnitController uc ) {
			if ( ! uc ) return;
			// Zero or negative values, such as fields missing from the stored data, leave the
			// unit's HP unchanged.
			if ( HPMax > 0 ) uc.HPMAX = HPMax;
			if ( HP > 0 ) uc.CurrentHP = HP;
		}
	}
}
