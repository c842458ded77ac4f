/*
 * Holds one fire-source action of a bullet-hell pattern, decoded once from its JSON dictionaries
 * into readonly values. Positions, distances, widths, radii and speed deltas are divided by 100.
 * In the right-half coordinate system, angles and angular offsets are negated. Fire counts,
 * interval, direction delta, fire angle and way count may be plain numbers or expression strings,
 * evaluated with n and N bound to BulletClearence. BulletHellManager uses EndTime and
 * UpdateFPSRatio to work out DPSPercent, and UpdateBulletLevel swaps the pooled bullet set.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using SeldaVan;

namespace Mivador
{
	public class MivadorBullethellReadonlyData
	{
		/// <summary>
		/// Set by BulletHellManager.AddBulletHell after all of a pattern's actions are read. It
		/// stays zero until then, or when the pattern's weighted total is zero.
		/// </summary>
		public float DPSPercent = 0;
		/// <summary>
		/// Damage multiplier for this bullet name from the pattern's bulletDamageRatio, 1 when
		/// absent; set by AddBulletHell.
		/// </summary>
		public float BulletDamageRatio;
		/// <summary>
		/// Filled by UpdateBulletLevel, so it stays null when there is no bullet name and no later
		/// call.
		/// </summary>
		public MivadorGameObjectList BulletList;
		public readonly Vector3 BHPosition;
		public readonly bool BHMirrorY;
		public readonly float BHMirrorDistanceY;
		public readonly int BHRepeatTimes;
		public readonly float BHStartTime;
		public readonly string BHSoundFileName;
		public readonly float FireSourceWaitTime;
		public readonly int FireSourceFireCount;
		public readonly int FireSourceFireCountMax;
		public readonly float FireSourceInterval;
		public readonly float FireSourceDirection;
		public readonly float FireSourceDirectionMax;
		public readonly bool FireSourceTargetPlayer;
		public readonly float FireSourceTargetPlayerOffset;
		public readonly float FireSourceDirectionDelta;
		public readonly float FireSourceFireAngle;
		public readonly int FireSourceBulletWays;
		public readonly int FireSourceFireWayBulletCount;
		public readonly float FireSourceFireWayWidth;
		public readonly float FireSourceFireRadius;
		public readonly float FireSourceFireRadiusDelta;
		public readonly float FireSourceBulletAngle;
		public readonly float FireSourceBulletAngleDelta;
		public readonly float FireSourceBulletSpeedDelta;
		public readonly string FireSourceBulletName;
		public readonly string FireSourceSound;
		public readonly int SEMode;
		public readonly float SETime;
		public readonly string SEBullet;
		public readonly int SEDirectionMode;
		public readonly float SEDirectionOffset;
		
		public readonly List<MivadorBulletActionReadonlyData> BulletActionlist;
		
		public MivadorBullethellReadonlyData (Dictionary<string, object> dictFireSource, Dictionary<string, object> dictFireSourceAction, CoordinateSystem theCoordinateSystem)
		{
			
            MathParser mathParser = new MathParser();
            mathParser.LocalVariables["n"] = (float)BulletHellManager.shared.BulletClearence;
            mathParser.LocalVariables["N"] = (float)BulletHellManager.shared.BulletClearence;

			// Each required key is read with the indexer and a direct unbox. A missing key, or a
			// value that is not the boxed float, bool or string expected, throws. Only the
			// action's sound key is optional.
			float scale = 100.0f;
			
			float _x = (float)dictFireSource["x"] / scale;
			float _y = (float)dictFireSource["y"] / scale;
			
			//旧版bh中 y坐标是从下向上增大
			BHPosition = new Vector3(_x, _y, 0);
			BHMirrorY = (bool)dictFireSourceAction["mirror"]; 
			BHMirrorDistanceY = (float)dictFireSourceAction["mirrorDistance"] / scale;
			// Repeat is rounded and kept at least 1, so 0.4 becomes 1.
			BHRepeatTimes = Mathf.Max(1, Mathf.RoundToInt((float)dictFireSourceAction["repeat"]));
			BHStartTime = (float)dictFireSourceAction["start"];

			if(dictFireSourceAction.ContainsKey("sound")) {
				BHSoundFileName = (string)dictFireSourceAction["sound"];
			}
			// Sounds are kept as bare file names without folder or extension, and an empty value
			// becomes null.
			if (string.IsNullOrEmpty (BHSoundFileName)) {
				BHSoundFileName = null;
			} else {
				BHSoundFileName = Path.GetFileNameWithoutExtension (BHSoundFileName);
			}
			
			Dictionary<string, object> dictSerialAction = (Dictionary<string, object>)dictFireSourceAction["serialAction"];
			
			FireSourceWaitTime = (float)dictSerialAction["waitTime"];
			
			MathExpression mathFireCount = new MathExpression(dictSerialAction["fireCount"]);
			// A null StringValue means the field was a plain number. Otherwise the string is
			// evaluated with n and N set above, and the result is rounded.
			FireSourceFireCount = mathFireCount.StringValue() == null ? mathFireCount.IntValue() : Mathf.RoundToInt (mathParser.Parse (mathFireCount.StringValue ()));
			FireSourceFireCount = Mathf.Max(FireSourceFireCount, 0);
			
			MathExpression mathFireCountMax = new MathExpression(dictSerialAction["fireCountMax"]);
			FireSourceFireCountMax = mathFireCountMax.StringValue() == null ? mathFireCountMax.IntValue() : Mathf.RoundToInt (mathParser.Parse (mathFireCountMax.StringValue ()));
			// The max is raised to at least the count, so the pair always forms a range: count 5
			// and max 3 give 5 and 5.
			FireSourceFireCountMax = Mathf.Max(FireSourceFireCountMax, FireSourceFireCount);
			
			MathExpression mathInterval = new MathExpression(dictSerialAction["interval"]);
			FireSourceInterval = mathInterval.StringValue() == null ? mathInterval.FloatValue() : mathParser.Parse (mathInterval.StringValue ());

			FireSourceDirection = (float)dictSerialAction["direction"];
			FireSourceDirectionMax = (float)dictSerialAction["directionMAX"];

			// The range is ordered before negation. In the right-half system, direction 10 with
			// max 30 becomes -10 and -30, leaving Max the smaller value.
			FireSourceDirectionMax = Mathf.Max(FireSourceDirection, FireSourceDirectionMax);
			if (theCoordinateSystem == CoordinateSystem.RightHalfCoordinateSystem) {
				FireSourceDirection = -FireSourceDirection;
				FireSourceDirectionMax = -FireSourceDirectionMax;
			}

			FireSourceTargetPlayer = (bool)dictSerialAction["targetPlayer"];
			FireSourceTargetPlayerOffset = (float)dictSerialAction["targetPlayerOffset"];
			if (theCoordinateSystem == CoordinateSystem.RightHalfCoordinateSystem) {
				FireSourceTargetPlayerOffset = -FireSourceTargetPlayerOffset;
			}


			MathExpression mathDirectionDelta = new MathExpression(dictSerialAction["directionDelta"]);
			FireSourceDirectionDelta = mathDirectionDelta.StringValue() == null ? mathDirectionDelta.FloatValue() : mathParser.Parse (mathDirectionDelta.StringValue ());
			if (theCoordinateSystem == CoordinateSystem.RightHalfCoordinateSystem) {
				FireSourceDirectionDelta = - FireSourceDirectionDelta;
			}

			
			MathExpression mathFireAngle = new MathExpression(dictSerialAction["fireAngle"]);
			FireSourceFireAngle = mathFireAngle.StringValue() == null ? mathFireAngle.FloatValue() : mathParser.Parse (mathFireAngle.StringValue ());
			
			
			MathExpression mathWay = new MathExpression(dictSerialAction["way"]);
			FireSourceBulletWays = mathWay.StringValue() == null ? mathWay.IntValue() : Mathf.RoundToInt (mathParser.Parse (mathWay.StringValue ()));
			FireSourceBulletWays = Mathf.Max(1, FireSourceBulletWays); //防止奇怪的0 [FireSourceBulletWays = 0; FireSourceBulletWays <= 0] 错误
			
			// FBC is rounded and kept at least 1. FWW is scaled by 100 like positions.
			FireSourceFireWayBulletCount = Mathf.Max(1, Mathf.RoundToInt((float)dictSerialAction["FBC"]));
			FireSourceFireWayWidth = (float)dictSerialAction["FWW"] / scale;
			
			FireSourceFireRadius = (float)dictSerialAction["radius"] / scale;
			FireSourceFireRadiusDelta = (float)dictSerialAction["radiusDelta"] / scale;
			
			
			FireSourceBulletAngle = (float)dictSerialAction["bulletAngle"];
			FireSourceBulletAngleDelta = (float)dictSerialAction["bulletAngleDelta"];
			if (theCoordinateSystem == CoordinateSystem.RightHalfCoordinateSystem) {
				FireSourceBulletAngle = -FireSourceBulletAngle;
				FireSourceBulletAngleDelta = -FireSourceBulletAngleDelta;
			}
						
			FireSourceBulletSpeedDelta = (float)dictSerialAction["bulletSpeedDelta"] / scale;
			FireSourceBulletName = (string)dictSerialAction["bulletName"];
			// An empty name becomes null. UpdateFPSRatio then counts the action as zero bullets,
			// and no pool entry is fetched.
			if(FireSourceBulletName == null || FireSourceBulletName == "") {
				FireSourceBulletName = null;
			}
			// 更新关卡弹幕等级
			if(FireSourceBulletName != null) {
				UpdateBulletLevel(-1, null); // 绑定此模式帧下子弹，无需等级变化
			}
			FireSourceSound = (string)dictSerialAction["sound"];
			if (string.IsNullOrEmpty (FireSourceSound)) {
				FireSourceSound = null;
			} else {
				FireSourceSound = Path.GetFileNameWithoutExtension(FireSourceSound);
			}
			// 主动爆炸
			SEMode = Mathf.RoundToInt((float)dictSerialAction["selfExplosion"]);
			SETime = (float)dictSerialAction["SE_Time"];
			
			SEBullet = (string)dictSerialAction["SE_BulletHell"];
			if(SEBullet == null || SEBullet == "") {
				SEBullet = null;
			}
			
			SEDirectionMode = Mathf.RoundToInt((float)dictSerialAction["SE_DirectionMode"]);
			SEDirectionOffset = (float)dictSerialAction["SE_DirectionOffset"];
			if (theCoordinateSystem == CoordinateSystem.RightHalfCoordinateSystem) {
				SEDirectionOffset = - SEDirectionOffset;
			}

			List<object> bulletList = dictSerialAction["bulletActionArray"] as List<object>;
			BulletActionlist = new List<MivadorBulletActionReadonlyData>();
			
			// Each bulletActionArray entry must be a dictionary and is decoded with the same
			// coordinate system.
			foreach (object theDict in bulletList) {
				MivadorBulletActionReadonlyData baReadonlyData = 
					new MivadorBulletActionReadonlyData((Dictionary<string, object>)theDict, theCoordinateSystem);
				BulletActionlist.Add(baReadonlyData);
			}
		}

		// 根据集合与选择的等级，更新使用的子弹资源
		public void UpdateBulletLevel(int level, List<string> bullets)
		{
			// A non-negative level picks from bullets, clamped to the last index, so level 5 with
			// 3 names uses index 2. Level -1, or a null or empty list, keeps FireSourceBulletName.
			// The pool is asked for Bullet/ plus that name, with BulletHellManager.shared as its
			// callback target.
			string theBullet = FireSourceBulletName;
			if(level >= 0 && bullets != null && bullets.Count > 0) {
				level = Mathf.Min (level, bullets.Count - 1);
				theBullet = bullets[level];
			}
            BulletList = MivadorObjectPool.shared.GetGameObjectArray("Bullet/" + theBullet, theBullet, BulletHellManager.shared);
		}

		// 子弹生命周期
		public float EndTime {
			get {
				// Uses the average fire count minus one as the number of gaps. With start 0.5,
				// repeat 2, wait 0.2, counts 2 and 4 (average 3, so 2 gaps) and interval 0.1: 0.5
				// + 2*(0.2 + 2*0.1) = 1.3. The interval is floored at 1/60, and so is the result.
				float midFireCount = Mathf.Max ((FireSourceFireCount + FireSourceFireCountMax) / 2.0f - 1, 0);
				return Mathf.Max (BHStartTime + BHRepeatTimes * (FireSourceWaitTime + midFireCount * Mathf.Max (1.0f / 60.0f, FireSourceInterval)), 1.0f / 60.0f);
			}
		}
		
		public float UpdateFPSRatio(float ratio) {
			// Bullets per action: repeat times the average fire count times ways times FBC, times
			// the given ratio. It is zero when there is no bullet name and doubled when mirrored.
			// Repeat 2, counts 2 and 4, 3 ways and FBC 1 give 18, or 36 when mirrored.
			float n = 1;
			n *= BHRepeatTimes;
			n *= (FireSourceFireCount + FireSourceFireCountMax) / 2.0f;
			n *= FireSourceBulletWays;
			n *= FireSourceFireWayBulletCount;
			if(string.IsNullOrEmpty(FireSourceBulletName)) {
				// 无子弹则认为不存在
				n = 0;
			}
			n *= ratio;
			if(!BHMirrorY) {
				return n;
			}
			return n*2;
		}
	}
}
