using System;
using UnityEngine;

namespace SCBUtility {
	public static class SoundUtil { // 声音工具
		static void Post( string ev, string prefix, GameObject obj ) { // 根据ID播放声音
			// A null name becomes empty. Single quotes are doubled so the name stays one SQL
			// string literal.
			var sql = "select event from wwise_event where name = '" + ( ev ?? string.Empty ).Replace( "'", "''" ) + "'";
			DbUtil.active?.ReadAsync( sql, reader => {
				var id = reader.GetString(0);
				// Posts "Play_" or "Stop_" plus the id. A blank id posts nothing.
				if ( !string.IsNullOrWhiteSpace(id) ) AkSoundEngine.PostEvent( prefix + "_" + id, obj );
			} );
		}
		
		public static void Play(string ev, GameObject obj ) {
			Post( ev, "Play", obj );
		}
		
		public static void Stop( string ev, GameObject obj ) {
			Post( ev, "Stop", obj );
		}
	}
}
