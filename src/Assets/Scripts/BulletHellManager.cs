/*
 * Singleton that parses bullet-hell pattern JSON into MivadorBullethell objects, keyed by
 * lowercased display name, and returns Clone() of them on request. AddBulletHell builds one
 * MivadorBullethellReadonlyData per fire-source action. Those constructors evaluate expressions
 * with BulletClearence as n and N, so it must be set before loading. Once a pattern is built, each
 * action gets a DPS share from its bullet count and damage ratio. The same instance is passed to
 * the object pool as its callback target and forwards created and cloned bullets to
 * theBulletManagerDelegate when one is set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

namespace Mivador
{
	public class BulletHellManager : IMivadorObjectPoolInterface
	{
		public static readonly BulletHellManager shared = new BulletHellManager();

		//amplification 增幅 子弹海的速度绝大部分是统一是设置为1
		public float BulletSpeedRatio = 1.0f;

		// 默认没有动态难度，所以此比值默认为1.0f(无动态难度时此项无用)
		public float DynamicBulletSpeedRatio
		{
			get {
				return _DynamicBulletSpeedRatio;
			}
		}
		private float _DynamicBulletSpeedRatio = 1.0f;


		/// <summary>
		/// Read by MivadorBullethellReadonlyData's constructor as n and N, so a change affects only
		/// patterns loaded afterwards.
		/// </summary>
		public int BulletClearence = 1; // 难度值，用于哔哔数学计算
		
		/// <summary>
		/// Keys are lowercased display names; a later pattern with the same name replaces the
		/// earlier one.
		/// </summary>
		Dictionary <string, MivadorBullethell > _mapBulletHell;

		public IBulletObjectManager theBulletManagerDelegate;

		private BulletHellManager ()
		{
			_mapBulletHell = new Dictionary <string, MivadorBullethell >();
		}

		public void Clear ()
		{
			Debug.Log ("BulletHellParser Clear!");
			_mapBulletHell.Clear ();
		}

		public MivadorBullethell BulletHell(string thename) {
			MivadorBullethell aBulletHell = null;//默认为null
			if(string.IsNullOrEmpty(thename)) {
				return aBulletHell;
			}
			// Lowercasing matches the keys written by AddBulletHell, so lookup ignores case.
			// Unknown names give null; a hit gives the stored entry's Clone() cast to
			// MivadorBullethell.
			thename = thename.ToLower();
			if(_mapBulletHell.ContainsKey(thename)) {
				aBulletHell = _mapBulletHell[thename].Clone() as MivadorBullethell;
			}
			return aBulletHell;
		}

		MivadorBullethellUpdateInfo GetExtraInfo(Dictionary<string, object> dict) {
			MivadorBullethellUpdateInfo info = new MivadorBullethellUpdateInfo();
			
			// Each section is read on its own. An exception inside one is caught and ignored,
			// keeping whatever entries were already added to that section.
			if(dict.ContainsKey("bulletUpdateInfo")) {
				try
				{
					var buj = dict["bulletUpdateInfo"] as Dictionary<string, object>;
					info.DictBulletUpdate = new Dictionary<string, List<string>>();
					foreach(var kvp in buj) {
						var sts = kvp.Value as List<object>;
						var newSts = new List<string>();
						foreach(var st in sts) {
							newSts.Add(st as string);
						}
						info.DictBulletUpdate[kvp.Key] = newSts;
					}
				}
				catch
				{
				}
			}
			if(dict.ContainsKey("bulletDamageRatio")) {
				try
				{
					var buj = dict["bulletDamageRatio"] as Dictionary<string, object>;
					info.DictBulletDamageRatio = new Dictionary<string, float>();
					foreach(var kvp in buj) {
						// The (float) unbox needs each value to be a boxed float; any other type
						// throws and ends this section.
						info.DictBulletDamageRatio[kvp.Key] = (float)kvp.Value;
					}
				}
				catch
				{
				}
			}
			
			// Null means neither bulletUpdateInfo nor bulletDamageRatio yielded a dictionary.
			if(info.DictBulletDamageRatio == null &&
			   info.DictBulletUpdate == null) {
				info = null;
			}
			return info;
		}
		
		public void AddBulletHell (string bulletHellText)
		{
			// The text must parse to an object with a bhA list of objects. The one update info
			// object is shared by every pattern from this text.
			Dictionary <string, object> map = Json.Deserialize(new StringReader(bulletHellText)) as Dictionary <string, object> ;

			MivadorBullethellUpdateInfo bulletHellUpdateInfo = GetExtraInfo(map);

			List<object> bulletHellList = map["bhA"] as List<object>;

			foreach (Dictionary<string, object> theDict in bulletHellList) {
				string dispName = theDict["display"] as string;
				// Entries with a null or empty display name are skipped and produce no pattern.
				if(dispName == null || dispName == "") {
					continue;
				}
				dispName = dispName.ToLower();
				// 将弹幕包创建为对象
				var theBulletHell = new MivadorBullethell ();
				theBulletHell.bulletHellUpdateInfo = bulletHellUpdateInfo;
				theBulletHell.bulletHellName = dispName;

				_mapBulletHell[dispName] = theBulletHell;

				List<object> list = theDict["fsA"] as List<object>;

				// Ends up as the longest EndTime among this pattern's actions, never below one 60
				// fps frame.
				float fpsFrameCount = 1.0f / 60.0f;
				float fpsRatioTotal = 0;

				foreach (Dictionary<string, object> dtx in list) {

					List<object> serialActionArray = dtx ["apA"] as List<object>;
					foreach (Dictionary<string, object> dty in serialActionArray) {
						MivadorBullethellReadonlyData mbhrd = new MivadorBullethellReadonlyData (dtx, dty, CoordinateSystem.RightHalfCoordinateSystem);

						fpsFrameCount = Mathf.Max(fpsFrameCount, mbhrd.EndTime);
						if (mbhrd != null) {
							theBulletHell.ReadOnlyDataList.Add (new MivadorBulletHellAction (mbhrd));
							// ratio is the action's weighted bullet count. r is its
							// bulletDamageRatio entry looked up by bullet name, defaulting to 1.
							float ratio = mbhrd.UpdateFPSRatio(1);
							float r = 1;
							if(bulletHellUpdateInfo != null && bulletHellUpdateInfo.DictBulletDamageRatio != null) {
								if(mbhrd.FireSourceBulletName != null && bulletHellUpdateInfo.DictBulletDamageRatio.ContainsKey(mbhrd.FireSourceBulletName)) {
									r = (float)bulletHellUpdateInfo.DictBulletDamageRatio[mbhrd.FireSourceBulletName];
								}
							}
							mbhrd.BulletDamageRatio = r;
							fpsRatioTotal += ratio * r;
						}
					}

				}
				if(fpsRatioTotal > 0 && theBulletHell.ReadOnlyDataList != null) {
					foreach(MivadorBulletHellAction mbha in theBulletHell.ReadOnlyDataList) {
						var mbhrd = mbha.ReadOnlyData;
						// Suppose action A has a count of 6 with r 1, action B a count of 4 with r
						// 0.5, and the longest EndTime is 2. The total is 6 + 2 = 8, so A gets
						// 2*1/8 = 0.25 and B gets 2*0.5/8 = 0.125. Each share uses the action's r
						// but not its count.
						mbhrd.DPSPercent = fpsFrameCount * mbhrd.BulletDamageRatio / fpsRatioTotal;
					}
				}
				   
			}

		}

		public void OnPrefabCreate(string name, GameObject theOrigin) {
			// Both callbacks do nothing when no delegate is set.
			if(theBulletManagerDelegate != null) {
				theBulletManagerDelegate.OnBulletPrefabCreated(name, theOrigin);
			}
		}
		public void OnNewObjectClone(string name, GameObject theOrigin, GameObject newBulletObject) {
			if(theBulletManagerDelegate != null) {
				theBulletManagerDelegate.OnBulletCloned(name, theOrigin, newBulletObject);
			}
		}
	}

}
