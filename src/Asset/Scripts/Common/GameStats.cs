/*
 * Protobuf-serialized save record holding tutorial progress, money, unlocks, acquired items and
 * skills, round status, dungeon layout and typed key-value prefs. Create builds a fresh record,
 * and SaveGame stamps the time and captures the current layout from the active scene. Clear resets
 * a record to the empty tutorial state. SetValue, GetValue and HasValue keep ints, floats and
 * strings in three separate dictionaries, and SetValue also calls PrefsUtil.Save on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SCBUtility {
	[ProtoContract]
	public class GameStats { // 游戏的数据统计存档系统存储数据结构
		
		/// <summary>
		/// ProtoMember numbers are the protobuf-net field tags written into save data, so
		/// renumbering or reusing a tag changes how existing saves deserialize.
		/// </summary>
		[ProtoMember(1)]
		public LordeTo.Tutorial.Stage TutorialStage;

		[ProtoMember(2)]
		public int Rupee; // 金币

		[ProtoMember(3)]
		public bool RollCut; // 是否关闭翻滚动画

		[ProtoMember(4)]
		public List<int> UnlockedBlueprints; // 解锁蓝图 弃用代码 1.0版本BOSS战击败后获得的蓝图

		[ProtoMember(5)]
		public List<string> UnlockedItems; // 解锁物品

		[ProtoMember(6)]
		public List<string> UnlockedNpcRooms; // 解锁物品房间

		[ProtoMember(7)]
		public List<string> PendingNpcDialogs; // 未处理NPC对话

		[ProtoMember(8)]
		public List<SeldaVan.PlayerAbility.ItemData> AquiredItems; // 得到的物品

		[ProtoMember(9)]
		public List<SeldaVan.PlayerAbility.SkillData> AquiredSkills; // 得到的技能

		[ProtoMember(10)]
		public LordeTo.RoundMgr.RoundStatus RoundStatus; // 游戏回合，当前所到剧情也就是当前通过了dashboard中关卡列表的第几关

		[ProtoMember(11)]
		public string Chapter; // 当前所到庇护所(章节) home场景中的剧情章节标题，
		// 比如 {chapter1 序章 有我看着你 chapter3.1 破碎的同盟 chapter4.1 疯狂的边缘 chapter5.2 无尽的死亡 chapter5.3 真正的死亡}
		// home场景为 没有章节号，表示庇护所第几次所处的“家”场景
		// dashboard场景为 标准的Chapter形式，表示庇护所第几次所处的的家的章节(剧情)

		[ProtoMember(12)]
		public string Layout; // 布局

		[ProtoMember(13)]
		public string[] LayoutQueue; // 布局队列

		[ProtoMember(14)]
		public string SaveTime; // 存档时间

		[ProtoMember(15)]
		public PlayerStats PlayerData; // 玩家属性

		[ProtoMember( 16 )]
		public Dictionary<string, string> PrefStrings; // 字符串偏移符记录字典

		[ProtoMember( 17 )]
		public Dictionary<string, int> PrefIntegers; // int型偏移符记录字典

		[ProtoMember( 18 )]
		public Dictionary<string, float> PrefFloats; // float型偏移符记录字典

		[ProtoMember(19)]
		public bool RabbitHoleUnlocked; // 解锁全部平台(兔洞引导)

		[ProtoMember(20)]
		public int DeluxeMoney; // 啾啾卡

		// 是否为空存档
		public bool Empty {
			// Clear resets the stage to Pending, so a cleared save also counts as empty.
			get { return TutorialStage == LordeTo.Tutorial.Stage.Pending; }
		}

		// 是否可以用来继续游戏，必须满足教程流程完结且存在布局配置信息
		public bool CanContinueLastGame {
			get { return TutorialStage == LordeTo.Tutorial.Stage.Finished && ! string.IsNullOrEmpty(Layout); }
		}

		// 创建空存档
		public static GameStats Create() { 
			// Every list and pref dictionary starts empty, and RoundStatus is sized by
			// RoundMgr.MaxLevels. Layout, LayoutQueue, Chapter and PlayerData stay null.
			int roundMax = LordeTo.RoundMgr.MaxLevels;
			var result = new GameStats {
				UnlockedItems = new List<string>(),
				UnlockedBlueprints = new List<int>(),
				UnlockedNpcRooms = new List<string>(),
				PendingNpcDialogs = new List<string>(),
				AquiredItems = new List<SeldaVan.PlayerAbility.ItemData>(),
				AquiredSkills = new List<SeldaVan.PlayerAbility.SkillData>(),
				RoundStatus = new LordeTo.RoundMgr.RoundStatus(roundMax),
				PrefFloats = new Dictionary<string, float>(),
				PrefIntegers = new Dictionary<string, int>(),
				PrefStrings = new Dictionary<string, string>()
			};
			
			result.RecordTime();
			return result;
		}

		// 记录当前存档时间
		public void RecordTime() {
			// Local time to the minute, so two saves within the same minute show the same stamp.
			SaveTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
		}
			
		// 记录布局信息
		public void SaveGame() {
			// The time is stamped even when the early return below skips the layout.
			RecordTime();
			if ( TutorialStage == LordeTo.Tutorial.Stage.Pending ) return;
			// In the home2 scene the layout is blanked, which makes CanContinueLastGame false.
			// Outside it, with no generated graph, the previous Layout, Chapter and queue are
			// kept. This method only fills fields and makes no PrefsUtil.Save call.
			if ( SceneManager.GetActiveScene().name.Equals( "home2" ) ) {
				Layout = string.Empty;
				LayoutQueue = new string[ 0 ];
			}
			else if ( ProceduralDungeon.LayoutMgr.Graph != null ) {
				var config = ProceduralDungeon.LayoutMgr.Config;
				Layout = ProceduralDungeon.LayoutSerializer.Serialize( config.name, ProceduralDungeon.LayoutMgr.Graph );
				var lang = LocalizeUtil.Suffix;
				// Chapter becomes the config's ChapterTitle, looked up through LocalizeUtil with
				// the current language suffix.
				Chapter = LocalizeUtil.GetLocalized( "localization", lang, "cn", config.ChapterTitle );
				LayoutQueue = NextSceneTrigger.LayoutQueue.Select( m => m.name ).ToArray();
			}
		}

		// 清理档案
		public void Clear() {
			// Unlike Create, this sets the collections and pref dictionaries to null, so readers
			// must handle null until they are rebuilt. SetValue recreates the pref dictionaries
			// when needed. SaveTime is left unchanged.
			Rupee = 0;
			DeluxeMoney = 0;
			PlayerData = null;
			LayoutQueue = null;
			Layout = string.Empty;
			Chapter = string.Empty;
			AquiredItems = null;
			AquiredSkills = null;
			UnlockedItems = null;
			UnlockedNpcRooms = null;
			UnlockedBlueprints = null;
			PendingNpcDialogs = null;

			PrefFloats = null;
			PrefStrings = null;
			PrefIntegers = null;

			RollCut = false;
			RabbitHoleUnlocked = false;
			TutorialStage = LordeTo.Tutorial.Stage.Pending;

			// RoundStatus is cleared in place rather than replaced, so it must be non-null here.
			RoundStatus.Clear();
		}
		
		public void SetValue<T>(String key, T val) {
			// Dispatch is on the runtime value. Only int, float and non-null string are stored,
			// each in its own dictionary, so one key can exist in several. Any other value stores
			// nothing, yet PrefsUtil.Save still runs.
			if ( val is int ) {
				int intVal = (int)(object)val;
				if(null == PrefIntegers) {
					PrefIntegers = new Dictionary<string, int>();
				}
				PrefIntegers[key] = intVal;
			} else if ( val is float ) {
				float floatVal = (float)(object)val;
				if(null == PrefFloats) {
					PrefFloats = new Dictionary<string, float>();
				}
				PrefFloats[key] = floatVal;
			} else if ( val is String ) {
				string stringVal = val as string;
				if(null == PrefStrings) {
					PrefStrings = new Dictionary<string, string>();
				}
				PrefStrings[key] = stringVal;
			}
			PrefsUtil.Save();
		}

		public T GetValue<T>(String key, T defaultValue) {
			// Dispatch here is on T, not on what was stored: after SetValue("k", 3), GetValue("k",
			// 0f) checks only PrefFloats and returns 0f. Any T other than int, float or string
			// returns the default.
			object val = defaultValue;
			Type t = typeof(T);
			if(t == typeof(int)) {
				if(null != PrefIntegers && PrefIntegers.ContainsKey(key)) {
					val = PrefIntegers[key];
				}
			} else if(t == typeof(float)) {
				if(null != PrefFloats && PrefFloats.ContainsKey(key)) {
					val = PrefFloats[key];
				}
			} else if(t == typeof(string)) {
				if(null != PrefStrings && PrefStrings.ContainsKey(key)) {
					val = PrefStrings[key];
				}
			}

           return (T)val;
		}

		public bool HasValue(String key) {
			// True when the key exists under any of the three types.
			return (null != PrefIntegers && PrefIntegers.ContainsKey(key)) 
				|| (null != PrefFloats && PrefFloats.ContainsKey(key))
				|| (null != PrefStrings && PrefStrings.ContainsKey(key));
		}
	}
}
