/*
 * A pattern groups MivadorBulletHellAction emitters that share one MivadorBullethellTransform.
 * Clone builds a runtime copy from a template. Step advances every action each frame and, once all
 * are finished, either repeats them by loop signal or fireCount or stops. BulletLevel pushes level
 * changes into the actions named in the update info.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Mivador
{
	public class MivadorBullethellUpdateInfo
	{
		/// <summary>
		/// Maps a FireSourceBulletName to the list passed, together with the level, to
		/// UpdateBulletLevel.
		/// </summary>
		public Dictionary<string, List<string>> DictBulletUpdate; //改dict里声明的bullet的等级变化
        public Dictionary<string, float> DictBulletDamageRatio; //改dict里个弹幕的伤害
    }


	public class MivadorBullethell : ICloneable
	{
		public int loopSignal = 1;
        public MivadorBullethellUpdateInfo bulletHellUpdateInfo; //声明该弹幕用于升级的弹幕

		public bool loop = false; //是否循环
		public bool loopWaitSignal = false;

		public bool bUseDPS = false;
		public float DPS = 0;

		protected bool _bIsFinished = false;

		public string bulletHellName;

		#region BulletHellAction
		public  List<MivadorBulletHellAction> ReadOnlyDataList;
		#endregion

        protected int _bulletLevel = -1; //弹幕等级
        public int BulletLevel
        {
            get { return _bulletLevel; }
            // Without update info the assignment is ignored and the level stays as it was.
            // Negative levels are stored but push no update.
            set
            {
                //等级被改变时执行
                if (value != _bulletLevel && bulletHellUpdateInfo != null)
                {
                    _bulletLevel = value;
                    if (_bulletLevel >= 0)
                    {
                        foreach (var item in ReadOnlyDataList)
                        {
                            if (bulletHellUpdateInfo.DictBulletUpdate != null && bulletHellUpdateInfo.DictBulletUpdate.ContainsKey(item.ReadOnlyData.FireSourceBulletName))
                            {
                                item.ReadOnlyData.UpdateBulletLevel(_bulletLevel, bulletHellUpdateInfo.DictBulletUpdate[item.ReadOnlyData.FireSourceBulletName]);
                            }
                        }
                    }

                }

            }
        }

        public void OnDPSChange(float oldValue, float newValue)
        {
            DPS = newValue;
        }

        public bool bIsFinished
        {
            get { return _bIsFinished; }
        }
        public MivadorBullethell()
		{
            ReadOnlyDataList = new List<MivadorBulletHellAction>();
            Transform = new MivadorBullethellTransform();
        }

		public int fireCount = 1; //弹幕发布数，等于0时且loop为true时可以用作signal.maxSignal分级别发射


		public class MivadorBullethellTransform
		{
			public Transform transform; //弹幕发射源
			public int layerID; //子弹层级

			public int clearence = 1;
			public float bulletSpeedRatio = 1; //子弹攻速速率

            /// <summary>
            /// Points back to the owning pattern without keeping it alive.
            /// </summary>
            public System.WeakReference ParentBulletHell;

        }
		public MivadorBullethellTransform Transform;

		#region interface
		public object Clone()
		{
			// Only the name and update info are carried over, and loop, fireCount and other
			// settings start from field defaults. Transform.transform stays null until the caller
			// sets it, and the actions read it when they reset and fire, so it must be set before
			// Step.
			MivadorBullethell bulletHell = new MivadorBullethell();

            bulletHell.bulletHellName = this.bulletHellName; //名字用于升级时认领需要生成的子弹名
            bulletHell.bulletHellUpdateInfo = this.bulletHellUpdateInfo; //指向当前弹幕模板升级的弹幕，以便升级
            foreach (var item in ReadOnlyDataList)
			{
				// Action clones share ReadOnlyData with the template, so a level update through
				// one copy affects every copy. Only their transform is rebound here.
				var newItem = (MivadorBulletHellAction)item.Clone();
				newItem.theTransform = bulletHell.Transform;
				bulletHell.ReadOnlyDataList.Add(newItem);
            }

			bulletHell.Transform.ParentBulletHell = new WeakReference(bulletHell); //弹幕和bulletHell相互指向

            return bulletHell;
		}

		public bool Step(float deltaTime)
		{
			bool bResult = true;
			// While paused, Step reports the pattern as still running without advancing any
			// action, until loopSignal rises above 0.
			if (loop && loopWaitSignal && loopSignal <= 0)
			{
				return true;
			}

			foreach (var item in ReadOnlyDataList)
			{
				item.Step(deltaTime);
				// True only when every action has finished. An empty list counts as finished.
				bResult = bResult && item.IsBulletHellFinish;
			}

			// Example: fireCount 2 without loop. The first full run lowers it to 1 and resets; the
			// second lowers it to 0 and the pattern ends, so Step returns false.
			if (loop && bResult)
			{
				bResult = false;
				loopSignal = Mathf.Max(loopSignal - 1, 0);
				Reset();
			}
			else if (fireCount > 0 && bResult)
			{
				if (fireCount>0)
				{
					fireCount--;
				}

				if (fireCount != 0)
				{
					bResult = false;
					Reset();
				}
			}
            _bIsFinished = bResult;
            return !bResult;
        }

        protected void Reset()
        {
            _bIsFinished = false;
            foreach (var item in ReadOnlyDataList)
            {
                item.Reset();
            }
        }
		#endregion
	}
}
